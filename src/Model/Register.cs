/*
 * Holds one device register as one string per value range, in four arrays: cached edits, values
 * last known on the device, defaults and startup values. The arrays stay null until SetInitial
 * (and SetDefault for defaults) has run, so those must come first. Edits go through Write, which
 * caches and, in write-through mode, pushes when cached differs from device; Pull and Push
 * exchange text commands over the transport port and keep device in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 裝置的一個 Register：每個範圍一個數值
    /// </summary>
    internal class Register
    {
        // 讀寫指令的前段，例如 {MG002
        private readonly string commandPrefix;

        // 傳輸層
        private readonly ITransportLayerSetting transportLayer;

        // 暫存值、裝置值、預設值、啟動時數值
        private string[] cached, device, defaults, initial;

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="code">半形符號</param>
        /// <param name="groupId">兩碼羣組編號</param>
        /// <param name="address">兩碼 Register 位址</param>
        /// <param name="transportLayer">傳輸層</param>
        /// <param name="ranges">以 / 分隔的範圍</param>
        public Register(char code, string groupId, string address, ITransportLayerSetting transportLayer, string ranges)
        {
            // The doubled brace gives a literal {, and the address is parsed as an integer: code
            // G, group 00 and address 02 give {MG002, while a non-numeric address throws.
            commandPrefix = $"{{M{code}{groupId}{int.Parse(address)}";
            this.transportLayer = transportLayer;
            // One range per / segment, e.g. 1:4:5/1~50 gives an enum range then an int range; the
            // number of ranges fixes how many values the register holds.
            ValueRanges = ranges.Split('/').Select(ParseRange).ToList().AsReadOnly();
        }

        /// <summary>
        /// 每個數值的範圍
        /// </summary>
        public IReadOnlyList<IRegisterRange> ValueRanges { get; }

        /// <summary>
        /// 暫存值與裝置值不同
        /// </summary>
        public bool IsDirty => !cached.SequenceEqual(device);

        /// <summary>
        /// 暫存值為預設值
        /// </summary>
        public bool IsDefault => cached.SequenceEqual(defaults);

        /// <summary>
        /// 暫存值為啟動時數值
        /// </summary>
        public bool IsInitial => cached.SequenceEqual(initial);

        /// <summary>
        /// 寫入裝置前
        /// </summary>
        public event EventHandler<RegisterValueUpdatedArgs> ValueUpdating;

        /// <summary>
        /// 寫入裝置後
        /// </summary>
        public event EventHandler<RegisterValueUpdatedArgs> ValueUpdated;

        /// <summary>
        /// 暫存值變更後
        /// </summary>
        public event EventHandler<RegisterValueUpdatedArgs> CachedValueUpdated;

        /// <summary>
        /// 取得暫存值
        /// </summary>
        public string GetValue(int valueId) => cached[valueId];

        /// <summary>
        /// 設定暫存值，寫通模式時立即寫入裝置
        /// </summary>
        public void SetValue(int valueId, string value)
        {
            if (!ValueRanges[valueId].IsValid(value))
            {
                throw new ArgumentException($"value {value} out of range");
            }

            // Cloned rather than edited in place: SetInitial and Pull let cached share its array
            // with device, so an in-place change would alter device too and IsDirty would stay
            // false.
            var values = (string[])cached.Clone();
            values[valueId] = value;
            Write(values);
        }

        /// <summary>
        /// 暫存值以逗號連接
        /// </summary>
        public override string ToString() => string.Join(",", cached);

        // 設定預設值
        internal void SetDefault(string text) => defaults = Split(text);

        // 設定啟動時數值：同時為裝置值與暫存值
        internal void SetInitial(string text)
        {
            // All three fields share one array, which works only because values are replaced,
            // never written into.
            initial = Split(text);
            device = initial;
            cached = initial;
        }

        // 讀入參數檔的數值：檢查後只設定暫存值
        internal void SetValues(string text)
        {
            var values = Split(text);
            for (int i = 0; i < values.Length; i++)
            {
                // Every value is checked before anything is cached, so a bad file entry leaves
                // cached unchanged.
                if (!ValueRanges[i].IsValid(values[i]))
                {
                    throw new ArgumentException($"value {values[i]} out of range");
                }
            }

            Cache(values);
        }

        // 從裝置讀取
        internal void Pull()
        {
            var command = commandPrefix + "R";
            // The device must echo the read command and close with }, e.g. {MG002R6,0,2,1} yields
            // the field text 6,0,2,1; afterwards cached shares device's array, so IsDirty is
            // false.
            var answer = transportLayer.Port.Send(command + "}");
            if (!answer.StartsWith(command) || !answer.EndsWith("}"))
            {
                throw new InvalidOperationException($"invalid answer {answer}");
            }

            device = Split(answer.Substring(command.Length, answer.Length - command.Length - 1));
            Cache(device);
        }

        // 寫入裝置
        internal void Push()
        {
            var values = cached;
            // ValueUpdating fires before sending, so listeners see it even when the device then
            // rejects the write.
            ValueUpdating?.Invoke(this, new RegisterValueUpdatedArgs(values));
            var command = $"{commandPrefix}W{string.Join(",", values)}}}";
            // Any reply other than an exact echo throws, leaving device unchanged so the register
            // stays dirty.
            if (transportLayer.Port.Send(command) != command)
            {
                throw new InvalidOperationException($"{command} rejected");
            }

            device = values;
            ValueUpdated?.Invoke(this, new RegisterValueUpdatedArgs(values));
        }

        // 捨棄變更
        internal void AbortChanges() => Cache(device);

        // 還原至預設值
        internal void ResetToDefault() => Write(defaults);

        // 還原至啟動時數值
        internal void ResetToInitial() => Write(initial);

        // 設定暫存值，寫通模式且有變更時寫入裝置
        private void Write(string[] values)
        {
            Cache(values);
            // Without write-through, or when cached already matches device, the change stays
            // cached until a later Push.
            if (transportLayer.WriteThrough && IsDirty)
            {
                Push();
            }
        }

        private void Cache(string[] values)
        {
            cached = values;
            // Raised on every cache, even when the values did not change.
            CachedValueUpdated?.Invoke(this, new RegisterValueUpdatedArgs(values));
        }

        // 將逗號分隔的欄位依各範圍的段數組成數值
        private string[] Split(string text)
        {
            var fields = text.Split(',');
            // The field total must equal the sum of every range's segment count, else
            // ArgumentException.
            if (fields.Length != ValueRanges.Sum(range => range.ValueSegmentCount))
            {
                throw new ArgumentException($"{text} does not fit {commandPrefix}");
            }

            var values = new string[ValueRanges.Count];
            // field advances by the segment count of the range just filled; with counts 1 and 3,
            // text 6,0,2,1 becomes 6 and 0,2,1.
            for (int i = 0, field = 0; i < values.Length; field += ValueRanges[i++].ValueSegmentCount)
            {
                values[i] = string.Join(",", fields, field, ValueRanges[i].ValueSegmentCount);
            }

            return values;
        }

        // 範圍：無 ~ 為列舉；含 , 為字串；# 開頭為字元；否則為整數
        private static IRegisterRange ParseRange(string range)
        {
            // Tests run in this order, so text without ~ is an enum even if it holds , or #, and
            // text with both ~ and , is a string even if it starts with #.
            if (!range.Contains('~'))
            {
                return new EnumRegisterRange(range);
            }

            if (range.Contains(','))
            {
                return new StringRegisterRange(range);
            }

            if (range.StartsWith("#"))
            {
                return new WCharRegisterRange(range);
            }

            return new IntRegisterRange(range);
        }
    }
}
