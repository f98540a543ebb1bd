/*
 * Sets the label text once on ready by joining the exported keys' results from Utu.Tr with the
 * separator.
 */
using Godot;
using Godot.Collections;

public partial class MultiKeyRichTextBox : RichTextLabel
{
    [Export]
    public Array<string> LocalizationKeys;
    [Export]
    public string Separator;


    public override void _Ready() {
        string txt = "";
        foreach (var key in LocalizationKeys) {
            txt += Utu.Tr(key);
            // Appended after every key, including the last, so the text ends with the separator.
            txt += Separator;
        }

        Text = txt;
    }
}
