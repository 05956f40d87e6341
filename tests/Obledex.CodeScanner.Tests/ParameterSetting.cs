using System;
using Obledex.CodeScanner.Model;

namespace Obledex.CodeScanner.Tests
{
    /// <summary>
    /// Language and visibility level, as ViewModel.MainWindow (WPF) provides them to the devices.
    /// </summary>
    internal sealed class ParameterSetting : IParameterSetting
    {
        private string language = "English";

        public string Language
        {
            get => language;
            set
            {
                language = value;
                // Raised on every assignment, even when the value is unchanged.
                LanguageSwitched?.Invoke(this, EventArgs.Empty);
            }
        }

        public Visibility ParameterVisibility { get; set; } = Visibility.Beginner;

        public event EventHandler LanguageSwitched;
    }
}
