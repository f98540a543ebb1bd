/*
 * Shows a countdown popup after settings change and reverts them when it runs out. Run starts a
 * coroutine that counts down from the exported seconds, refreshing the label once a second, and
 * raises Revert at the end. Pressing Apply or Revert stops that coroutine, clears it and raises
 * the matching event. While _coroutine is non-null, Run does nothing.
 */
using System;
using System.Collections;
using Godot;

[Tool]
public partial class PopupBox_ApplySettings_AutomaticRevert : Control
{
    [Export] private Button         _apply  = null;
    [Export] private Button         _revert = null;
    [Export] private RichTextLabel  _label  = null;

    [Export] private int         _timerSeconds      = 20;

    private Coroutine _coroutine      = null;
    private int       _secondsRemaining = 0;

    public event Action Apply;
    public event Action Revert;

    public override void _Ready()
    {
        // The tool script also runs in the editor, so button handlers are wired only at runtime.
        if (Engine.IsEditorHint())
            return;

        _apply.Pressed += () =>
        {
            _coroutine?.Stop();
            _coroutine = null;
            Apply?.Invoke();
        };

        _revert.Pressed += () =>
        {
            _coroutine?.Stop();
            _coroutine = null;
            Revert?.Invoke();
        };
    }

    public void Run()
    {
        if (_coroutine != null)
            return;

        _coroutine = new(Update());
        CoroutineRunner.Run(_coroutine);
        return;
    }

    IEnumerator Update()
    {
        _secondsRemaining = _timerSeconds;

        UpdateLabel();

        string guid = Guid.NewGuid().ToString();
        // Counts down through zero to -1. With 20 seconds the loop runs 21 times, showing 19 down
        // to -1, so Revert fires about 21 seconds after Run.
        while (_secondsRemaining >= 0)
        {
            yield return new WaitForSeconds(1.0f, false);

            // Stops quietly if the node was freed during the wait, so no label update or event
            // reaches a freed instance.
            if (!IsInstanceValid(this))
                yield break;

            GD.Print($"{guid} -> {_secondsRemaining}");

            _secondsRemaining--;
            UpdateLabel();
        }

        // Clearing the field lets a later Run start a fresh countdown.
        _coroutine?.Stop();
        _coroutine = null;
        Revert?.Invoke();
    }

    private void UpdateLabel()
    {
        _label.Text = Utu.Tr("SETTINGSMENU_CONFIRMATIONPOPUP_AUTOREVERT", _secondsRemaining);
    }
}
