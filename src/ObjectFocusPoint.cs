/*
 * Holds nodes as children and, each frame outside the editor, glides them toward this control's
 * origin. Callers add objects, poll AreObjectsInFocus until they arrive, then free or detach them.
 * Only Control and Node2D children are handled; any other child type throws.
 */
using Godot;
using static Godot.Control;

[Tool]
public partial class ObjectFocusPoint : Control {
  public bool CenterObjects = true;

  public void AddObject(Node n) {
    // reparent if needed
    if (n.GetParent() != null) {
      n.Reparent(this);
    } else {
      AddChild(n);
    }
  }

  public override void _Process(double delta) {
    // if in editor, do nothing
    if (Engine.IsEditorHint())
      return;

    // move each child towards this control's position
    foreach (var child in GetChildren()) {
      switch (child) {
        case Control childControl:
          // The factor 1 - e^(-10·delta·GameSpeed) closes the same fraction of the gap per unit of
          // scaled time, whatever the frame rate. With CenterObjects the target is minus half the
          // size, so the child's centre lands on the origin.
          childControl.Position = childControl.Position.Lerp(Vector2.Zero - (CenterObjects ? childControl.Size / 2f : Vector2.Zero), 1f - Mathf.Exp(-10f * (float)delta * GameSettings.Instance.GameSpeed));
          break;
        case Node2D node2D:
          node2D.Position = node2D.Position.Lerp(Vector2.Zero, 1f - Mathf.Exp(-10f * (float)delta * GameSettings.Instance.GameSpeed));
          break;
        default:
          throw new System.NotImplementedException($"Not implemented type '{child.GetType()}'");
      }
    }
  }

  // queue_free all children
  public void FreeObjects() {
    // Runs backwards because each removal shifts the indices of later children.
    for (int i = GetChildCount() - 1; i >= 0; i--) {
      var child = GetChild(i);
      RemoveChild(child);
      child.QueueFree();
    }
  }

  // detach all children but keep them in the scene, placed before this node
  public void DetachObjects() {
    for (int i = GetChildCount() - 1; i >= 0; i--) {
      var child = GetChild(i);
      var parent = GetParent();
      child.Reparent(parent);
      // Places each child directly before this node in the parent's child list.
      parent.MoveChild(child, GetIndex());
    }
  }

  public bool IsObjectInFocus(Node node) {
    switch (node) {
      case Control control:
        // A centred Control is checked by its centre, not its top-left, against the 0.1 tolerance.
        if ((control.Position + (CenterObjects ? control.Size / 2f : Vector2.Zero)).Length() > .1f) {
          return false;
        }
        break;
      case Node2D node2D:
        if (node2D.Position.Length() > .1f) {
          return false;
        }
        break;
      default:
        throw new System.NotImplementedException($"Not implemented type '{node.GetType()}'");
    }

    return true;
  }

  public bool AreObjectsInFocus() {
    foreach (var child in GetChildren()) {
      if (!IsObjectInFocus(child)) {
        return false;
      }
    }

    return true;
  }
}
