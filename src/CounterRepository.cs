/*
 * Holds counter rows read from CSV, keyed by counter id, and resolves the texture files for them.
 * Each row gives an id, a texture path and tags, and any later columns are kept as parameters.
 */
using System;
using System.Collections.Generic;
using Godot;

public class CounterRepository: CSVReader
{
    private readonly Dictionary<StringName, CounterData> _counters;
    public CounterRepository()
    {
        _counters = new Dictionary<StringName, CounterData>();
    }

    protected override void Initialize()
    {
        _counters.Clear();
    }

    public CounterData GetCounter(StringName counterId)
    {
        // Unknown ids throw here instead of returning a default.
        if(!_counters.TryGetValue(counterId, out var counterData))
            throw new Exception($"Failed to acquire {counterId}");

        return counterData;
    }

    public Texture2D GetTexture(StringName counterId)
    {
        var texturePath = _counters[counterId].TexturePath;
        // The suffix is inserted before the last four characters, which fits a dot and a
        // three-letter extension: "Art/Star.png" becomes "Art/Star_Texture.png". An id missing
        // from the table throws from the indexer, which sits outside the try.
        var path = texturePath.Insert(texturePath.Length - 4, "_Texture");

        try
        {
            // Both a null load result and an exception fall back to the placeholder sticker
            // texture.
            return GD.Load<Texture2D>(path) ?? GD.Load<Texture2D>(
                "res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
        }
        catch (Exception e)
        {
            GD.PrintErr(e);
            return GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
        }
    }
    
    public Texture2D GetShadowTexture(StringName stickerId)
    {
        var texturePath = _counters[stickerId].TexturePath;
        // Uses the same scheme as GetTexture with "_Shadow_Texture", so "Art/Star.png" becomes
        // "Art/Star_Shadow_Texture.png".
        var path = texturePath.Insert(texturePath.Length - 4, "_Shadow_Texture");

        try
        {
            return GD.Load<Texture2D>(path) ?? GD.Load<Texture2D>(
                "res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
        }
        catch (Exception e)
        {
            GD.PrintErr(e);
            return GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
        }
    }

    protected override void ReadLine(string[] line)
    {
        if (line.Length < 3)
        {
            GD.Print("CounterRepository: invalid line '" + string.Join(",", line) + "'");
            return;
        }
        
        var parameters = new List<string>();
        for (var i = 3; i < line.Length; i++)
        {
            if(line.TryGetValue(i, out var parameter))
                parameters.Add(parameter);
        }
        
        var counter = new CounterData
        {
            CounterId   = line[0],
            TexturePath = line[1],
            Tags        = line[2].Split(','),
            Parameters  = parameters.ToArray()
        };
        
        // Dictionary.Add throws on a repeated counter id; ReadFile catches it and stops loading
        // the remaining rows.
        _counters.Add(counter.CounterId, counter);
    }

    public struct CounterData
    {
        public string CounterId { get; set; }
        public string TexturePath { get; set; }
        public string[] Tags { get; set; }
        public string[] Parameters { get; set; }
    }
}
