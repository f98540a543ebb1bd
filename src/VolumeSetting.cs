/*
 * Controls the volume of one audio bus. Initialize stores the bus id in upper case and sets the
 * slider from a linear volume between 0 and 1. The stored id also selects the localized label,
 * which is refreshed when the row becomes visible or the language changes. Static helpers convert
 * between linear volume and decibels, with -60 dB standing for silence.
 */
using Godot;
using System;
using System.Runtime.CompilerServices;

public partial class VolumeSetting : HBoxContainer
{
    [Export] public Label Name;
    [Export] public Slider Slider;
    [Export] public CheckBox CheckBox;

    public bool IsMuted => !CheckBox.ButtonPressed;

    private float _minDB = -60;
    private float _maxDB = 0;

    private string _cachedBusId;
    public string CachedBusId => _cachedBusId;

    public override void _Ready()
    {
        VisibilityChanged += () =>
        {
            if (Visible)
            {
                UpdateLabel();
            }
        };
    }

    public void Initialize(string busId, double volumeValue)
    {
        _cachedBusId = busId.ToUpper();
        // The volume arrives as a fraction: 0.5 with a MaxValue of 100 puts the slider at 50.
        Slider.Value = volumeValue * Slider.MaxValue;

        UpdateLabel();
    }

    public override void _Notification(int what)
    {
        if (what == UtuNotifications.LocalizationChanged)
        {
            UpdateLabel();
        }
    }

    private void UpdateLabel()
    {
        if (Name != null && !string.IsNullOrEmpty(_cachedBusId))
        {
            Name.Text = Utu.Tr("SETTINGSMENU_AUDIO_VOLUME_" + _cachedBusId.ToUpper());
        }
    }

    public float SliderValueToDB()
    {
        // Log10 of zero would give negative infinity, so an empty slider returns the floor. Half
        // of the maximum gives 20·log10(0.5), about -6.02 dB.
        if (Slider.Value == 0)
        {
            return _minDB;
        }
        var linearValue = Slider.Value / Slider.MaxValue;

        return (float)(20 * Math.Log10(linearValue));
    }

    public static float LinearToDB(double value)
    {
        if (value == 0)
        {
            return -60;
        }

        return (float)(20 * Math.Log10(value));
    }

    public static double DbToLinear(double value)
    {
        if (value <= -60)
        {
            return 0;
        }
        // This reverses LinearToDB: -6.02 dB gives about 0.5.
        return (float)Math.Pow(10, value / 20);
    }
}
