using Godot;
using System;
using System.Collections.Generic;

public partial class Licenses : Control
{
    [Export] private BackButton _backButton;

    [Export] private Control _areaToClick;
    [Export] private Label _godotLicenceLabel;
    [Export] private Control _divider;

    [Export] private VBoxContainer _container;
    
    private string _licencePath = "res://Licenses/";
    
    public static bool IsHovered { get; private set; }

    public event Action Back;

    public override void _Ready()
    {
        _areaToClick.Connect(Control.SignalName.MouseEntered, Callable.From(OnMouseEnteredButton));
        _areaToClick.Connect(Control.SignalName.MouseExited,  Callable.From(OnMouseExitedButton));
        
        _backButton.Pressed += () => { Back?.Invoke(); };

        // Each block is a fresh copy of the template label, so the template keeps its settings and
        // can be copied again.
        Label licenceLabel = _godotLicenceLabel.Duplicate() as Label;
        licenceLabel.Text = Engine.GetLicenseText();
        _container.AddChild(licenceLabel);
        
        Control control = _divider.Duplicate() as Control;
        _container.AddChild(control);
        
        foreach (var path in GetLicenseFilePathsFromFolder(_licencePath))
        {
            string s;
            using (var se = FileAccess.Open(path, FileAccess.ModeFlags.Read))
            {
                s = se.GetAsText();
            }
            licenceLabel = _godotLicenceLabel.Duplicate() as Label;
            _container.AddChild(licenceLabel);
            licenceLabel.Text = s;
            control = _divider.Duplicate() as Control;
            _container.AddChild(control);
        }
        
        var licenseInfo = Engine.GetLicenseInfo();
        var copyrightInfo = Engine.GetCopyrightInfo();
        
        licenceLabel = _godotLicenceLabel.Duplicate() as Label;
        _container.AddChild(licenceLabel);
        licenceLabel.Text = "";
        
        foreach (var dictionary in copyrightInfo)
        {
            licenceLabel.Text += "\n";
            licenceLabel.Text += dictionary["name"];
            licenceLabel.Text += "\n";
            
            var array = dictionary["parts"].As<Godot.Collections.Array<Godot.Collections.Dictionary>>();

            foreach (var arrayElement in array)
            {
                var files = arrayElement["files"].As<Godot.Collections.Array>();
                var copyright = arrayElement["copyright"].As<Godot.Collections.Array>();
                
                licenceLabel.Text += "Files: ";
                licenceLabel.Text += "\n";
                foreach (var arrayFile in files)
                {
                    licenceLabel.Text += arrayFile;
                    licenceLabel.Text += "\n";
                }

                licenceLabel.Text += "Copyright: ";
                foreach (var arrayCopyright in copyright)
                {
                    licenceLabel.Text += arrayCopyright;
                    licenceLabel.Text += ", ";
                }
                
                licenceLabel.Text += "\n";
                licenceLabel.Text += "License: ";
                licenceLabel.Text += arrayElement["license"];
            }
            
            licenceLabel.Text += "\n";
        }
        
        control = _divider.Duplicate() as Control;
        _container.AddChild(control);
        
        licenceLabel = _godotLicenceLabel.Duplicate() as Label;
        _container.AddChild(licenceLabel);
        licenceLabel.Text = "";

        // Each license name is followed on the next line by its full text, all within one label.
        foreach (var key in licenseInfo.Keys)
        {
            licenceLabel.Text += "\n";
            licenceLabel.Text += key;
            licenceLabel.Text += "\n";
            licenceLabel.Text += licenseInfo[key];
        }
        
        control = _divider.Duplicate() as Control;
        _container.AddChild(control);

        // The template is hidden only at the end, so the copies made while it was visible do not
        // carry the hidden state.
        _godotLicenceLabel.Hide();
    }

    /// <summary>
    /// Recursively collects the paths of .txt files under the given folder. The path must end in a
    /// slash because names are appended to it directly. A folder that cannot be opened yields an
    /// empty list.
    /// </summary>
    private List<string> GetLicenseFilePathsFromFolder(string path)
    {
        List<string> tempList = new List<string>();
        
        using var folder = DirAccess.Open(path);
        if (folder != null)
        {
            folder.ListDirBegin();
            var file = folder.GetNext();

            // GetNext returns an empty string once the listing is exhausted.
            while (file != "")
            {
                if (folder.CurrentIsDir()) { tempList.AddRange(GetLicenseFilePathsFromFolder(path + file + "/")); }
                else { if (file.EndsWith(".txt")) { tempList.Add(path + file); } }
                file = folder.GetNext();
            }
        }
            
        return tempList;
    }
    
    private void OnMouseEnteredButton() { IsHovered = true; }
    private void OnMouseExitedButton() { IsHovered = false; }

    public override void _Input(InputEvent @event)
    {
        if (IsHovered)
        {
            if (@event is InputEventMouseButton { Pressed: false, ButtonIndex: MouseButton.Left }) { Back?.Invoke(); }
        }
    }
}
