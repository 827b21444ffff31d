// Stand-in for PlayGen's Unity utilities: localization, reduced to its language-change event.
using System;

namespace PlayGen.Unity.Utilities.Localization
{
    public static class Localization
    {
        public static event Action LanguageChange;
    }
}
