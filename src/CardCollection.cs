/*
 * Copies the exported card blueprints once when the node is ready, then drops the blueprint array.
 * GetCards hands out those copies, and it returns null before _Ready runs or when no blueprints
 * were set.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;

public partial class CardCollection : Control
{
    [Export] Card[] _cardCollectionBlueprint;
    Card[] _cardCollection;

    public override void _Ready()
    {
        if (_cardCollectionBlueprint is not null)
        {
            _cardCollection = _cardCollectionBlueprint.Select(c => (Card)c.Duplicate(15)).ToArray();
            _cardCollectionBlueprint = null;
        }
    }

    public IEnumerable<Card> GetCards()
    {
        return _cardCollection;
    }
}
