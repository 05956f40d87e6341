/*
 * Gives derived model classes a PropertyChanged event and a protected helper that raises it for a
 * named property.
 */
using System.ComponentModel;

namespace Obledex.CodeScanner.Model
{
    /// <summary>
    /// 可觀察物件，屬性變更時通知
    /// </summary>
    public abstract class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// 屬性變更事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 發出屬性變更事件
        /// </summary>
        /// <param name="propertyName">屬性名稱</param>
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // With no subscriber the null-conditional call does nothing; the name is passed on
            // unchecked.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
