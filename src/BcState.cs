/*
 * Holds the shared placement state of a piece on the game table: position, dimension, selection,
 * index and a link to the owning BcGame. Every position write through Position or IsOnTable goes
 * to handlePositionChanged. That method lets subclasses adjust the value, then stores it and
 * notifies only when it differs. UserKeyMove turns a keyboard direction and amount into a relative
 * adjustment, applies it, marks the game dirty through Changed and ends with EndOfMove. EndOfMove
 * removes the piece from the table when its rotated footprint no longer overlaps the table region,
 * then tells the game the move completed.
 */
using System;
using System.Windows.Media.Media3D;
using System.Xml.Linq;

namespace lanbevo
{
  public abstract class BcState : BcNotifyable
  {
    public virtual bool IsComponent()
    {
      // Is implemented in BcComponentState
      return false;
    }

    public virtual bool IsModel()
    {
      // Is implemented in BcModelState
      return false;
    }

    public virtual bool IsActsAsModel()
    {
      // Is implemented only in BcUnitState, for a unit of one model
      return IsModel();
    }

    private bool isSelected;

    public BcPosition Position
    {
      get { return position; }
      // The assigned value may be rewritten by modifyChangedPosition and is ignored when equal to
      // the current position.
      set { handlePositionChanged(value); }
    }

    public bool IsOnTable
    {
      get { return position.onTable; }

      set 
      {
        // Works on a copy so the change reaches position only through handlePositionChanged, which
        // runs the subclass hooks and notifications.
        BcPosition p = new BcPosition(position);
        p.onTable = value;
        handlePositionChanged(p); 
      }
    }

    public bool IsInBox
    {
      get { return !position.onTable; }
      set
      {
        IsOnTable = !value;
      }
    }

    public BcDimension Dimension
    {
      get { return dimension; }
      set
      {
        dimension = value;
      }
    }

    public bool IsSelected
    {
      get { return isSelected; }
      set
      {
        // Notifies only on an actual change, whereas Index notifies on every assignment.
        if (isSelected != value)
        {
          isSelected = value;
          NotifyPropertyChanged();
      }
      }
    }

    public int Index
    {
      get { return index; }
      set
      {
        index = value;
        NotifyPropertyChanged("Index");
      }
    }

    public int ActiveRound
    {
      // Falls back to round 1 while no game is attached.
      get { return game == null ? 1 : game.ActiveRound; }
    }

    public BcState()
    { 
      // The game must be set BEFORE NotifyPropertyChanged, but AFTER the fields have their initialising value
      game = null;
      isSelected = false;
    }
    public virtual BcGame Game
    {
      get { return game; }
      set { game = value; }
    }
    protected BcGame game;
    protected BcPosition position;
    protected BcDimension dimension;
    protected int index;
    /// <summary>
    /// When true, handlePositionChanged skips modifyChangedPosition and stores the value as given.
    /// </summary>
    protected bool surpressModifyChangedPosition;
    /// <summary>
    /// Copies the shared fields into s; selection and surpressModifyChangedPosition on s are left
    /// as they are.
    /// </summary>
    protected void CloneBase(BcState s)
    {
      s.game = game;
      s.position = position;
      s.dimension = dimension;
      s.index = index;
    }
    /// <summary>
    /// Has effect only with an attached game that has an active state: that state stops counting as
    /// a clone and the game is flagged dirty.
    /// </summary>
    public void Changed()
    {
      if (game != null && game.ActiveState != null)
      {
        game.ActiveState.IsClone = false;
        game.IsDirty = true;
      }
    }

    /// <summary>
    /// Pulls the reference point back inside the far table edges, e.g. width 48, dimension.X 2 and
    /// CX 0.5 turn an X of 50 into 48 - 2 + 0.5 = 46.5. Values below zero are not adjusted, and
    /// Game must be set.
    /// </summary>
    public void ValidityCheck()
    {
      double boardX = Game.Table.WidthInternal;
      double boardY = Game.Table.LengthInternal;

      if (position.X >= boardX)
      {
        position.X = boardX - dimension.X + dimension.CX;
      }
      if (position.Y >= boardY)
      {
        position.Y = boardY - dimension.Y + dimension.CY;
      }
    }

    /// <summary>
    /// A positive quantity for a sideways or forward move is converted from the table's grid unit
    /// to inches. A zero or negative one becomes half the piece's width or length for pieces acting
    /// as a model, and 0.5 otherwise; e.g. Left with 0 on a model 1.0 wide moves X by -0.5.
    /// </summary>
    public void UserKeyMove(MeasurmentUnits.eDirection dir, double quantity)
    {
      switch (dir)
      {
        case (MeasurmentUnits.eDirection.Left):
        case (MeasurmentUnits.eDirection.Right):
          {
            if (quantity > 0.0)
              quantity = MeasurmentUnits.ConvertUnits(quantity, game.Table.GridMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
            else if (IsActsAsModel())
              quantity = dimension.X / 2.0;
            else
              quantity = 0.5;
            break;
          }
        case (MeasurmentUnits.eDirection.Forwards):
        case (MeasurmentUnits.eDirection.Backwards):
          {
            if (quantity > 0.0)
              quantity = MeasurmentUnits.ConvertUnits(quantity, game.Table.GridMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.inches);
            else if (IsActsAsModel())
              quantity = dimension.Y / 2.0;
            else
              quantity = 0.5;
            break;
          }
        // Rotation amounts are used without unit conversion; only non-positive ones are replaced
        // by 5.0.
        default:
          {
            if (quantity <= 0.0)
              quantity = 5.0;
            break;
          }
      }

      // Lower bound for every direction, so a converted amount of 0.05 still moves by 0.1.
      if (quantity < 0.1)
        quantity = 0.1;

      // Fields not set in the chosen case keep their default values; the adjustment is applied
      // relative to the current position.
      BcPosition adjustment = default(BcPosition);
      switch (dir)
      {
        // Because the components are placed relative clockwise A (Antilockwise in display)
        // , it appears that this way the direction in which the components rotate are as they appear. eg Perculiar.
        case (MeasurmentUnits.eDirection.Backwards):
          {
            adjustment.Y = quantity;
            break;
          }
        case (MeasurmentUnits.eDirection.Forwards):
          {
            adjustment.Y = -quantity;
            break;
          }
        case (MeasurmentUnits.eDirection.Left):
          {
            adjustment.X = -quantity;
            break;
          }
        case (MeasurmentUnits.eDirection.Right):
          {
            adjustment.X = quantity;
            break;
          }
        case (MeasurmentUnits.eDirection.AntiClockwise):
          {
            adjustment.NormalizedA = -quantity;
            break;
          }
        case (MeasurmentUnits.eDirection.Clockwise):
          {
            adjustment.NormalizedA = quantity;
            break;
          }
        case (MeasurmentUnits.eDirection.WheelAntiClockwise):
          {
            adjustment.NormalizedA = -quantity;
            // Pivot at -CX, the edge opposite the one WheelClockwise uses.
            adjustment.X = -dimension.CX;
            break;
          }
        case (MeasurmentUnits.eDirection.WheelClockwise):
          {
            adjustment.NormalizedA = quantity;
            // Pivot at dimension.X - CX from the reference point.
            adjustment.X = dimension.X - dimension.CX;
            break;
          }
        case (MeasurmentUnits.eDirection.Flip):
          {
            // Turns by 180 around a pivot dimension.Y along Y; quantity is ignored here.
            adjustment.NormalizedA = 180.0;
            adjustment.X = 0.0;
            adjustment.Y = dimension.Y;
            break;
          }
      }

      BcPosition newPosition;

      switch (dir)
      {
        case (MeasurmentUnits.eDirection.WheelClockwise):
        case (MeasurmentUnits.eDirection.WheelAntiClockwise):
          {
            newPosition = adjustment.RotatePointAroundThisRelativePoint(Position);
            break;
          }
        case (MeasurmentUnits.eDirection.Flip):
          {
            newPosition = adjustment.FlipPointAroundThisRelativePoint(Position);
            break;
          }
        default:
          {
            // A component moved with no angle in the adjustment is only translated; everything
            // else goes through RotateAndTransFormRelative.
            if (IsComponent() && adjustment.A == 0.0)
            {
              newPosition = adjustment.TransFormRelative(Position);
            }
            else
            {
              newPosition = adjustment.RotateAndTransFormRelative(Position);
            }
            break;
          }
      }

      // Assigning through Position runs the subclass hooks before Changed flags the game and
      // EndOfMove checks the table.
      Position = newPosition;
      Changed();

      EndOfMove();
    }


    /// <summary>
    /// The table check runs before the game is told the move completed.
    /// </summary>
    public virtual void EndOfMove()
    {
      CheckIfOnTable();
      SignalMoveCompleted();
    }

    public void SignalMoveCompleted()
    {
      if (game != null)
        game.MoveCompletedSignaled(this);
    }
    
    public void CheckIfOnTable()
    {
      // Pieces already in the box are not checked again.
      if (!position.onTable)
        return;

     // The four corners of the footprint, measured from the reference point at (CX, CY) within the
     // dimension.
     BcPosition p0 = new BcPosition(
        - dimension.CX
        , - dimension.CY
        );

      BcPosition p1 = new BcPosition(
        dimension.X - dimension.CX,
        - dimension.CY
        );

      BcPosition p2 = new BcPosition(
        - dimension.CX,
        dimension.Y - dimension.CY
        );

      BcPosition p3 = new BcPosition(
        dimension.X - dimension.CX,
        dimension.Y - dimension.CY
        );

      // Each corner is moved into table coordinates by the current position.
      p0 = p0.RotateAndTransFormRelative(Position);
      p1 = p1.RotateAndTransFormRelative(Position);
      p2 = p2.RotateAndTransFormRelative(Position);
      p3 = p3.RotateAndTransFormRelative(Position);

      BcRegion region;
      region = new BcRegion();

      region.SetPosition(p0);
      region.UnionPosition(p1);
      region.UnionPosition(p2);
      region.UnionPosition(p3);

      // Requires game to be set; a footprint not touching the table region is passed to
      // game.RemoveFromTable.
      bool overlapsTable = game.Table.Region.Intersects(region);

      if (!overlapsTable)
        game.RemoveFromTable(this);
    }

    /// <summary>
    /// Restores position and dimension directly, so neither modifyChangedPosition nor
    /// handlePositionChangedEffect runs. Returns false and changes nothing when prev is null.
    /// </summary>
    public virtual bool ResetFromPrevious(BcState prev)
    {
      if (prev == null)
        return false;

      position = prev.position;
      dimension = prev.dimension;
      NotifyPropertyChanged();

      return true;
    }

    protected virtual void handlePositionChanged(BcPosition value)
    {
      if (!surpressModifyChangedPosition)
      {
        modifyChangedPosition(ref value);
      }

      // An equal value causes no store, effect call or notification.
      if (!position.Equal(ref value))
      {
        position = value;
        handlePositionChangedEffect();
        NotifyPropertyChanged();
      }
    }
    protected virtual void modifyChangedPosition(ref BcPosition value)
    {
      // Used in BcModelState and BcUnitState to adjust their relative positions
    }
    protected virtual void handlePositionChangedEffect()
    {
    }

    public virtual void Unlink()
    {
      // Drops only the game link; afterwards ActiveRound returns 1 and Changed does nothing.
      game = null;
    }
  }
}
