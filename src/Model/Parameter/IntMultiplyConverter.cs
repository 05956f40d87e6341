using System;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 整數倍值轉換器
    /// </summary>
    internal class IntMultiplyConverter : IIntConverter
    {
        /// <summary>
        /// 放大倍率
        /// </summary>
        private int multiplier;
        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="multiplier">放大倍率</param>
        public IntMultiplyConverter(int multiplier)
        {
            this.multiplier = multiplier;
        }
        /// <summary>
        /// 數值轉換
        /// </summary>
        /// <param name="input">輸入值</param>
        /// <returns>輸出值</returns>
        public object Convert(int input)
        {
            // Converts a device value to a displayed value. For example, multiplier 10 turns 3
            // into 30.
            return multiplier * input;
        }
        /// <summary>
        /// 反向數值轉換
        /// </summary>
        /// <param name="input">欲反轉的輸入值</param>
        /// <returns>輸出值</returns>
        public int ConvertBack(object input)
        {
            // input must be a boxed int. The division truncates, so 35 becomes 3. A multiplier of
            // 0 throws DivideByZeroException.
            return (int)input / multiplier;
        }
    }
}
