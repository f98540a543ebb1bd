/*
 * Records one scheduled event of a run, with its outcome state and extra JSON state, and resolves
 * the texture and tooltip to show for it. Both lookups fall through the same order: the
 * schedule-selection id is handled first, then a combat event's opponent, then the event's own
 * data, then its event type. For combat events, AdditionalStateInfoObject must hold a serialized
 * CombatPoolEntry.
 */
using System.Text.Json;
using Godot;

public class CoreLoopSectionState
{
  public enum EState
  {
    Incomplete,
    CompletedOrWin,
    Lost,
    Skipped,
  }

  public string EventId { get; set; }
  public EState State { get; set; }
  public bool HideInCalendarView { get; set; }
  public string AdditionalStateInfoObject { get; set; }
  public int Day { get; set; }
  public bool DontShowScheduleAfter { get; set; }

  /// <summary>
  /// Returns the public properties as JSON.
  /// </summary>
  public override string ToString() => JsonSerializer.Serialize(this);

  public Texture2D GetEventTexture()
  {
    // The schedule-selection id is not looked up as an event. If its texture fails to load, the
    // placeholder is used.
    if (EventId == EventTypes.ScheduleSelection)
     return GD.Load<Texture2D>("res://Art/Textures/Schedule/Schedule_MyDay_Day_RandomEvent_Texture.png") ??
             GD.Load<Texture2D>("res://Art/Textures/Stickers/Sticker_Placeholder_Texture.png");
    
    EventsRepository.EventData eventData = GameDb.EventsRepository.GetEventData(EventId);

    if (eventData.EventTypeId == EventTypes.Combat)
    {
      var combatPoolEntry = JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(AdditionalStateInfoObject);
      OpponentData opponent = GameDb.OpponentRepository.GetOpponent(combatPoolEntry.OpponentId);
      // A blank or whitespace path is skipped, and a path that fails to load falls through to the
      // event's own texture.
      if (!string.IsNullOrEmpty(opponent.EventTexturePath) && !string.IsNullOrWhiteSpace(opponent.EventTexturePath))
      {
        var tex = GD.Load<Texture2D>(opponent.EventTexturePath);
        if (tex != null) return tex;
      }
    }
    
    if (!string.IsNullOrEmpty(eventData.EventTexturePath) && !string.IsNullOrWhiteSpace(eventData.EventTexturePath))
    {
      Texture2D tex = GD.Load<Texture2D>(eventData.EventTexturePath);
      if (tex != null) return tex;
    }

    // The last fallback has no null check, so it can return null.
    EventTypeRepository.EventTypeData eventType = GameDb.EventTypeRepository.GetEventType(eventData.EventTypeId);
    return GD.Load<Texture2D>(eventType.EventTexturePath);
  }

  public string GetEventTooltip()
  {
    // Here the event id itself is used as the event type id.
    if (EventId == EventTypes.ScheduleSelection)
      return Utu.Tr(GameDb.EventTypeRepository.GetEventType(EventId).EventTooltip);
    
    EventsRepository.EventData eventData = GameDb.EventsRepository.GetEventData(EventId);
    if (eventData.EventTypeId == EventTypes.Combat)
    {
      var combatPoolEntry = JsonSerializer.Deserialize<CombatPoolRepository.CombatPoolEntry>(AdditionalStateInfoObject);
      OpponentData opponent = GameDb.OpponentRepository.GetOpponent(combatPoolEntry.OpponentId);
      if (!string.IsNullOrEmpty(opponent.EventTooltip) && !string.IsNullOrWhiteSpace(opponent.EventTooltip))
        return Utu.Tr(opponent.EventTooltip);
    }

    if (!string.IsNullOrEmpty(eventData.EventTooltip) && !string.IsNullOrWhiteSpace(eventData.EventTooltip))
      return Utu.Tr(eventData.EventTooltip);

    EventTypeRepository.EventTypeData eventType = GameDb.EventTypeRepository.GetEventType(eventData.EventTypeId);
    return Utu.Tr(eventType.EventTooltip);
  }
}
