using System;
using System.Windows.Data;
using System.Windows.Markup;
using Microsoft.Practices.Prism.ViewModel;
using Symelor.Safelock.Globalization;

namespace Common.UserInterface
{
    /// <summary>
    /// {ui:Translate Key} in XAML: the text of the key in the current language, renewed when the language changes.
    /// </summary>
    public class TranslateExtension : MarkupExtension
    {
        public TranslateExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding("Text") { Source = new TranslatedText(Key), Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }

        private class TranslatedText : NotificationObject
        {
            private readonly string _key;

            public TranslatedText(string key)
            {
                _key = key;
                TranslationManager.LanguageChanged += (s, e) => RaisePropertyChanged(() => Text);
            }

            public string Text
            {
                get { return _key.Translate(); }
            }
        }
    }
}
