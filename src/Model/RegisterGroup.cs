/*
 * Holds the registers of one group keyed by address string, kept in sorted key order, all sharing
 * one transport layer. Text of the form address,content; is parsed by Entries for construction,
 * defaults, startup values and file values, and ToString writes cached values back in that same
 * form. Each bulk operation walks the registers one by one, so the first exception stops it with
 * earlier registers already changed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 裝置的一個 Register 羣組，例如 G00
    /// </summary>
    internal class RegisterGroup
    {
        // 依位址排序的 Register
        private readonly SortedDictionary<string, Register> registers = new SortedDictionary<string, Register>();

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="code">半形符號</param>
        /// <param name="groupId">兩碼羣組編號</param>
        /// <param name="transportLayer">傳輸層</param>
        /// <param name="ranges">範圍內容，例如 01,1:4:5;02,1~50;</param>
        public RegisterGroup(char code, string groupId, ITransportLayerSetting transportLayer, string ranges)
        {
            foreach (var (address, text) in Entries(ranges))
            {
                // Add throws on a repeated address; e.g. 01,1:4:5;02,1~50; builds registers 01 and
                // 02.
                registers.Add(address, new Register(code, groupId, address, transportLayer, text));
            }
        }

        /// <summary>
        /// 位址 -> Register
        /// </summary>
        public IReadOnlyDictionary<string, Register> Registers => registers;

        /// <summary>
        /// 設定預設值，例如 01,1;02,6,0,2,1;
        /// </summary>
        public void SetDefaultString(string values)
        {
            foreach (var (address, text) in Entries(values))
            {
                // An address missing from the group throws KeyNotFoundException; registers not
                // listed keep whatever defaults they had.
                registers[address].SetDefault(text);
            }
        }

        /// <summary>
        /// 設定啟動時數值
        /// </summary>
        public void SetInitialString(string values)
        {
            foreach (var (address, text) in Entries(values))
            {
                // SetInitial also resets that register's cached and device values.
                registers[address].SetInitial(text);
            }
        }

        /// <summary>
        /// 設定參數檔的數值（只設定暫存值）
        /// </summary>
        public void SetValues(string values)
        {
            foreach (var (address, text) in Entries(values))
            {
                registers[address].SetValues(text);
            }
        }

        /// <summary>
        /// 從裝置讀取所有 Register
        /// </summary>
        public void PullAll()
        {
            foreach (var register in registers.Values)
            {
                register.Pull();
            }
        }

        /// <summary>
        /// 將有變更的 Register 依位址寫入裝置
        /// </summary>
        public void PushAll()
        {
            // Only dirty registers are sent; each Push updates device, so a repeated PushAll sends
            // nothing new.
            foreach (var register in registers.Values.Where(register => register.IsDirty))
            {
                register.Push();
            }
        }

        /// <summary>
        /// 捨棄變更
        /// </summary>
        public void AbortChanges()
        {
            foreach (var register in registers.Values)
            {
                register.AbortChanges();
            }
        }

        /// <summary>
        /// 還原至預設值
        /// </summary>
        public void ResetToDefault()
        {
            foreach (var register in registers.Values)
            {
                // In write-through mode each register whose value differs from device is pushed
                // right away, one command per register.
                register.ResetToDefault();
            }
        }

        /// <summary>
        /// 還原至啟動時數值
        /// </summary>
        public void ResetToInitial()
        {
            foreach (var register in registers.Values)
            {
                register.ResetToInitial();
            }
        }

        /// <summary>
        /// 暫存值，例如 01,1;02,6,0,2,1;
        /// </summary>
        public override string ToString()
        {
            // Each register prints its cached values comma-joined, so the output has the form
            // SetValues reads back.
            return string.Concat(registers.Select(register => $"{register.Key},{register.Value};"));
        }

        // 以 ; 分隔的項目：位址, 內容
        private static IEnumerable<(string, string)> Entries(string body)
        {
            // Empty entries, such as after the final ;, are dropped; splitting at the first comma
            // keeps commas in the content, and an entry with no comma makes Substring throw.
            foreach (var entry in body.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
            {
                var comma = entry.IndexOf(',');
                yield return (entry.Substring(0, comma), entry.Substring(comma + 1));
            }
        }
    }
}
