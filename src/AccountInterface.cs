/*
 * Fits the sizes of the account panel's buttons and loose labels when the panel is enabled, and
 * again on each resolution or language change while it stays enabled.
 */
using System.Linq;
using PlayGen.SUGAR.Unity;
using PlayGen.Unity.Utilities.Localization;
using PlayGen.Unity.Utilities.Text;
using UnityEngine;
using UnityEngine.UI;

public class AccountInterface : BaseAccountInterface
{
    private void OnEnable()
    {
        DoBestFit();

        BestFit.ResolutionChange += DoBestFit;
        Localization.LanguageChange += DoBestFit;
    }

    private void OnDisable()
    {
        BestFit.ResolutionChange -= DoBestFit;
        Localization.LanguageChange -= DoBestFit;
    }

    private void DoBestFit()
    {
        this.GetComponentsInChildren<Button>(true).ToList().BestFit();
        // Labels under a button or input field are excluded, so a button's label is fitted only
        // through its button.
        this.GetComponentsInChildren<Text>().Where(t => !t.GetComponentsInParent<Button>(true).Any() 
                && !t.GetComponentsInParent<InputField>(true).Any()).BestFit(true);
    }
}
