/*
 * Keeps the chosen language, English unless serialized otherwise, and tells every listener of
 * onLanguageChanged each time CurrentLanguage is assigned.
 */
namespace Dravidor.HungrySnake.Management
{
    using UnityEngine;
    using UnityEngine.Events;

    public class SettingsManager : MonoBehaviour
    {
        public enum Language
        {
            English,
            Norwegian
        }

        [System.Serializable]
        public class LanguageEvent : UnityEvent<Language> { }

        [SerializeField]
        private Language _currentLanguage = Language.English;

        public LanguageEvent onLanguageChanged = new LanguageEvent();

        public Language CurrentLanguage
        {
            get { return _currentLanguage; }
            set
            {
                _currentLanguage = value;
                // Fires on every assignment, even of the same language, and only after the field
                // is stored, so listeners reading CurrentLanguage see the new value.
                onLanguageChanged.Invoke(value);
            }
        }
    }
}
