using System;
using System.Collections.Generic;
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
        // one text per key, shared by all its uses: a text stays subscribed to the static LanguageChanged, so views opened again add none
        private static readonly Dictionary<string, TranslatedText> _texts = new Dictionary<string, TranslatedText>();

        public TranslateExtension(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            TranslatedText text;
            // Entries are never removed, so the map grows by one per distinct key used.
            if (!_texts.TryGetValue(Key, out text))
            {
                _texts[Key] = text = new TranslatedText(Key);
            }

            // One-way binding to Text, so one LanguageChanged notification updates every target of
            // this key.
            var binding = new Binding("Text") { Source = text, Mode = BindingMode.OneWay };
            return binding.ProvideValue(serviceProvider);
        }

        private class TranslatedText : NotificationObject
        {
            private readonly string _key;

            public TranslatedText(string key)
            {
                _key = key;
                // The static event keeps this text alive for the lifetime of TranslationManager.
                TranslationManager.LanguageChanged += (s, e) => RaisePropertyChanged(() => Text);
            }

            public string Text
            {
                get { return _key.Translate(); }
            }
        }
    }
}
