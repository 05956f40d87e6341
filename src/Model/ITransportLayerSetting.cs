using Obledex.Communication;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 傳輸層設定：Register 經由此連接埠與裝置通訊
    /// </summary>
    internal interface ITransportLayerSetting
    {
        /// <summary>
        /// 目前的連接埠
        /// </summary>
        IPort Port { get; }

        /// <summary>
        /// 寫通模式：數值變更時立即寫入裝置
        /// </summary>
        bool WriteThrough { get; }
    }
}
