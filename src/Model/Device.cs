/*
 * Describes a scanner device to the rest of the program: subclasses supply its identity strings,
 * parameter categories and nodes, connection and interface events, and the file, transfer, reset
 * and flash operations. The base class keeps only the busy flag and the progress of the current
 * process. BeginProcess and EndProcess set and clear IsBusy and raise ProcessBegin and ProcessEnd,
 * with a fresh ProcessStatus handed to ProcessBegin listeners.
 */
using System;
using System.Collections.Generic;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 條碼機裝置
    /// </summary>
    public abstract class Device : ObservableObject, IDescriptable, IWaitable, IDisposable
    {
        // 裝置型號
        public abstract string Name { get; }

        public abstract string DisplayName { get; }

        public abstract string ToolTip { get; }

        public abstract string Description { get; }

        // 韌體版本
        public abstract string Version { get; }

        // 通訊介面名稱
        public abstract string Interface { get; }

        // 參數類別
        public abstract IReadOnlyList<ICategory> ParameterCategories { get; }

        // 所有參數
        public abstract IReadOnlyList<INode> Parameters { get; }

        // 寫通模式：參數變更時立即寫入裝置
        public bool WriteThrough { get; set; }

        // 是否處理中
        public bool IsBusy { get; private set; }

        // 目前程序的進度
        public ProcessStatus ProcessStatus { get; private set; }

        /// <summary>
        /// These events are abstract, so each subclass declares its own storage and raising for
        /// them.
        /// </summary>
        public abstract event EventHandler<ConnectionLostArgs> ConnectionLost;
        public abstract event EventHandler SerialParameterSwitching;
        public abstract event EventHandler SerialParameterSwitched;
        public abstract event EventHandler InterfaceSwitching;
        public abstract event EventHandler<InterfaceSwitchedArgs> InterfaceSwitched;
        public abstract event EventHandler<InputReceivedArgs> CodeReceived;

        // 程序開始
        public event EventHandler<ProcessWaitingArgs> ProcessBegin;

        // 程序結束
        public event EventHandler ProcessEnd;

        // 讀入參數檔
        public abstract void LoadParameters(string filename);

        // 儲存參數檔
        public abstract void SaveParameters(string filename);

        // 從裝置讀取參數
        public abstract void DownloadParameters();

        // 將參數寫入裝置
        public abstract void UploadParameters();

        // 捨棄未寫入的變更
        public abstract void AbortChanges();

        // 還原至出廠參數
        public abstract void ResetToDefault();

        // 還原至啟動時參數
        public abstract void ResetToInitial();

        // 參數保存至 Flash
        public abstract void WriteToFlash();

        /// <summary>
        /// Standard dispose pattern: the public entry calls the protected overload with true, then
        /// suppresses finalization so a derived finalizer, if any, does not run.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // 開始程序：忙碌中，新的進度
        protected void BeginProcess()
        {
            IsBusy = true;
            // A new ProcessStatus for each process, so ProcessBegin listeners get an object that
            // no earlier process has touched.
            ProcessStatus = new ProcessStatus();
            ProcessBegin?.Invoke(this, new ProcessWaitingArgs(ProcessStatus));
        }

        // 結束程序
        protected void EndProcess()
        {
            // ProcessStatus is left pointing at the finished process's status.
            IsBusy = false;
            ProcessEnd?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Empty in the base, so Dispose does nothing unless a subclass overrides this.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
