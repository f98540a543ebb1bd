/*
 * Language picker. On ready it fills the option button from the locale table and selects the
 * current locale. Picking an entry applies that locale at once, stores its code in settings and
 * notifies the scene tree. OK marks the language as chosen, saves settings and raises Completed.
 */
using System;
using Godot;

[Tool]
public partial class PopupBox_LanguageSelection : Control
{
    [Export] public OptionButton LanguageOptionButton   = null;
    [Export] public BaseButton   OkButton               = null;

    public event Action Completed;

    public override void _Ready()
    {
        InitLanguage();

        LanguageOptionButton.ItemSelected += (selected) =>
        {
            // A value with no matching locale logs an error and leaves settings and the active
            // locale unchanged.
            if (!Utu.TryGetLocaleData((int)selected, out LocaleData locale))
            {
                GD.PrintErr($"Failed to find locale with id: {selected}");
                return;
            }

            GameSettings.Instance.LanguageCode = locale.Code;
            TranslationServer.Singleton.SetLocale(locale.Code);
            // Propagating from the root lets every node in the tree refresh its translated text.
            GetTree().Root.PropagateNotification(UtuNotifications.LocalizationChanged);

            return;
        };

        OkButton.Pressed += OnOkButton;
    }

    private void OnOkButton()
    {
        // Disabling the button first keeps further presses from saving again or raising Completed
        // twice.
        OkButton.Disabled = true;

        GameSettings.Instance.LanguageSelected = true;
        GameSettings.Instance.Save();

        Completed?.Invoke();
        return;
    }

    private void InitLanguage()
    {
        // Any failure is only logged, which can leave the list partly filled or the selection
        // unset.
        try
        {
            LanguageOptionButton.Clear();
            foreach (var kvp in Utu.Locales)
                LanguageOptionButton.AddItem(kvp.Value.Native, kvp.Value.Index);

            LanguageOptionButton.Selected = Utu.GetCurrentLocaleIndex();
        }
        catch (Exception e)
        {
            GD.PrintErr(e);
        }
    }
}
