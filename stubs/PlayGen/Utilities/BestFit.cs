// Stand-in for PlayGen's Unity utilities: best-fit font sizing of UI texts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UIText = UnityEngine.UI.Text;

namespace PlayGen.Unity.Utilities.Text
{
    public static class BestFit
    {
        public static event Action ResolutionChange;
    }

    public static class BestFitExtensions
    {
        private const int MaxFontSize = 60;

        public static void BestFit(this List<Button> buttons)
        {
            buttons.SelectMany(b => b.GetComponentsInChildren<UIText>(true)).BestFit(true);
        }

        // All texts get one size: the largest at which each fits its rect, estimating a character
        // as 0.6 font sizes wide and a line as one font size high.
        public static void BestFit(this IEnumerable<UIText> texts, bool includeInactive)
        {
            var fitted = texts.Where(t => includeInactive || t.gameObject.activeInHierarchy).ToList();
            if (fitted.Count == 0)
            {
                return;
            }
            var size = fitted.Min(t =>
            {
                var rect = t.GetComponent<RectTransform>().rect;
                var length = string.IsNullOrEmpty(t.text) ? 0 : t.text.Length;
                return Mathf.Clamp((int)Mathf.Min(rect.height, length == 0 ? MaxFontSize : rect.width / (0.6f * length)), 1, MaxFontSize);
            });
            foreach (var text in fitted)
            {
                text.fontSize = size;
            }
        }
    }
}
