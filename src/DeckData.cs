/*
 * Serializable deck record holding an id, a week number and its cards. ToString renders the record
 * as indented JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using Godot;
using Array = Godot.Collections.Array;

[JsonSerializable(typeof(DeckData))]
public class DeckData
{
    [JsonInclude]
    public string Id { get; set; }
    
    [JsonInclude]
    public int Week { get; set; }
    
    [JsonInclude]
    public List<CardData> Cards { get; set; }
    
    public override string ToString()
    {
        return JsonSerializer.Serialize(this, new JsonSerializerOptions
        {
            WriteIndented = true
        });
    }
}
