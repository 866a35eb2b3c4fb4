/*
 * Shows a wargame table as a WPF canvas. It draws the background, grid and tint overlay, and keeps
 * one on-screen item for each unit, model, terrain piece and counter that the loaded game has on
 * the table. Game status events, zoom changes and display-profile changes all lead into
 * UpdateItemsOnTable or setItemZoomLevel, which add, refresh or remove items in the three visual
 * lists and in Children together. Mouse handling runs in a fixed order: OnMouseDown calls
 * StartMouseItemMove, which captures the mouse. Each OnMouseMove then calls MouseItemMove, and
 * OnMouseUp calls EndItemMove. Keyboard input moves or turns the selected item, and a MouseStatus
 * event reports pointer and item details after each change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace lanbevo {
	public class TableControl : Canvas {
		/// <summary>
		/// Zoom starts at 100 and its change callback refreshes the grid and the items' zoom level.
		/// SnapAngle starts at 5 degrees. Focusable is forced to true so that the canvas can take
		/// keyboard focus, which OnMouseDown requests, and so receive the key handlers below.
		/// </summary>
		static TableControl() {
			ZoomProperty = DependencyProperty.Register("Zoom", typeof(Double), typeof(TableControl),
					new FrameworkPropertyMetadata(100.0, new PropertyChangedCallback(PropertyChanged_Zoom)));
			SnapAngleProperty = DependencyProperty.Register("SnapAngle", typeof(Double), typeof(TableControl),
					new FrameworkPropertyMetadata(5.0));
			MouseStatusEvent = EventManager.RegisterRoutedEvent("MouseStatus",
					RoutingStrategy.Bubble, typeof(RoutedMouseStatusEventHandler), typeof(TableControl));
			FocusableProperty.OverrideMetadata(typeof(TableControl), new UIPropertyMetadata(true));
		}


		/// <summary>
		/// Bubbles up from the table, so a parent window can show position, distance and zoom
		/// without holding a reference to this control.
		/// </summary>
		public static readonly RoutedEvent MouseStatusEvent;
		public event RoutedEventHandler MouseStatus { add { AddHandler(MouseStatusEvent, value); } remove { RemoveHandler(MouseStatusEvent,value); } }
		private static DependencyProperty ZoomProperty;

		private static DependencyProperty SnapAngleProperty;

		private BcGame game;
		private double uwidth;
		private double ulength;
		private double ugridMajor;
		private double ugridMinor;
		private bool hardCodeZoomLevel;

		/// <summary>
		/// Height shown as Alt in the mouse status at 100% zoom. It is given in inches and
		/// converted to the grid unit when a game loads.
		/// </summary>
		private double StandardAlt = 24.0d;
		/// <summary>
		/// Unit used for every position and distance in the mouse status. It is taken from the
		/// table's grid measurement unit in LoadGame.
		/// </summary>
		private MeasurmentUnits.eMeasurmentUnits unitsForMouseEvents;

		// Drawing Stuff
		private LineGridControl lineGridControl;
		private Rectangle overlayRectangle;
		private Color overlayColor;

		private List<VisualBlockUnit> visUnits;
		private List<VisualBlockModel> visModels;
		private List<VisualComponent> visComponents;
		private Boolean showMinor = true;
		private Boolean showMajor = true;
		/// <summary>
		/// Zoom band currently in force. setItemZoomLevel recalculates it, and it selects the
		/// display profile used to build and draw items.
		/// </summary>
		private BcDisplayProfile.eZoomLevel levZoom = BcDisplayProfile.eZoomLevel.Near;
		private BcDisplayProfile.eZoomLevel hardCodedZoomLevel = BcDisplayProfile.eZoomLevel.Near;

		private double moveAnimationDuration = VisualGameItem.DEFAULT_ANIMATION_DURATION;

		/// <summary>
		/// Position of the dragged item when the drag began, used to report how far it has moved in
		/// this drag.
		/// </summary>
		private Point itemBeingMovedStartPoint;
		private Point startMouseCapturePanel;
		/// <summary>
		/// Last pointer position applied to the dragged item. Each move adds only the difference
		/// from this point, then stores the new point.
		/// </summary>
		private Point endMouseCapturePanel;
		/// <summary>
		/// In move-and-turn dragging this holds the previous pointer position, and it advances on
		/// every turning step.
		/// </summary>
		private Point wayPointMouseCapturePanel0;	// used for turning calculations
		private Point wayPointMouseCapturePanel1;	// used for turning calculations
		private double overlayOpacity = 0.5;
		/// <summary>
		/// Passed on to the grid control, which receives it as its HideMinor setting.
		/// </summary>
		private double hideMinor = 18.0d;
		/// <summary>
		/// Drag distance, in units of 72 points, over which a move-and-turn drag can swing the item
		/// through 180 degrees.
		/// </summary>
		private double turnDistance = 12.0d;
		/// <summary>
		/// Unsnapped heading that is built up during a move-and-turn drag. The item gets its
		/// snapped form, so small turns add up instead of being lost to snapping.
		/// </summary>
		private double lastWayPointAngle;
		/// <summary>
		/// Drag behaviour chosen by modifier keys: no key moves and turns, Alt only turns, Ctrl
		/// only moves. Alt takes priority over Ctrl.
		/// </summary>
		private eMouseMoveOperation noKeyMouseMoveOperation = eMouseMoveOperation.MoveAndTurn;
		private eMouseMoveOperation altKeyMouseMoveOperation = eMouseMoveOperation.Turn;
		private eMouseMoveOperation ctrlKeyMouseMoveOperation = eMouseMoveOperation.Move;

		public enum eMouseMoveOperation {
			Move,
			Turn,
			MoveAndTurn
		}

		VisualGameItem itemBeingMoved;

		private Boolean mouseMoveEnabled;
		private Boolean mouseTurnEnabled;
		/// <summary>
		/// True when the press landed on an inner handle of the item. The item then handles the
		/// drag itself, and table-level move and turn are switched off.
		/// </summary>
		private Boolean mouseMoveItemInteral;
		private BcDisplayProfileSet displayProfileSet;

		public double Zoom {
			get { return (Double)GetValue(ZoomProperty); }
			set { SetValue(ZoomProperty, value); }
		}

		public double SnapAngle {
			get { return (Double)GetValue(SnapAngleProperty); }
			set {
				// Values outside 0 to 180 are ignored, so the previous snap angle stays in force.
				if (value >= 0.0d && value <= 180.0d) SetValue(SnapAngleProperty, value);
			}
		}

		/// <summary>
		/// Once set, the fixed level replaces the zoom-based level. No member of this class clears
		/// hardCodeZoomLevel again, so later Zoom changes no longer change the band.
		/// </summary>
		public BcDisplayProfile.eZoomLevel HardCodedZoomLevel {
			get { return this.hardCodedZoomLevel; }
			set {
				this.hardCodedZoomLevel = value;
				this.hardCodeZoomLevel = true;
				setItemZoomLevel(false);
			}
		}

		public event EventHandler ActiveUnitModelComboChanged;

		/// <summary>
		/// The user override wins unless it is Whatever; otherwise the value comes from the profile
		/// for the current zoom band. Setting it redraws every item, and setItemZoomLevel keeps the
		/// override only while the zoom band stays the same.
		/// </summary>
		public BcDisplayProfile.eUnitModelCombo ActiveUnitModelCombo {
			get {
				if (displayProfileSet.OverRideUnitModelCombo != BcDisplayProfile.eUnitModelCombo.Whatever)
					return (displayProfileSet.OverRideUnitModelCombo);
				return (displayProfileSet.Profile(levZoom).LooseUnitModelCombo);
			}
			set {
				displayProfileSet.OverRideUnitModelCombo = value;
				if (ActiveUnitModelComboChanged != null)
					ActiveUnitModelComboChanged(this, EventArgs.Empty);
				setItemZoomLevel(true);
			}
		}

		public double HideMinor {
			get { return (this.hideMinor); }
			set {
				this.hideMinor = value;
				if (lineGridControl != null) lineGridControl.HideMinor = this.hideMinor;
			}
		}

		public Boolean ShowMinor {
			// Before a game has drawn the grid this reports true, whatever value was stored.
			get { if (lineGridControl == null) return (true); else return (lineGridControl.ShowMinor); }
			set {
				this.showMinor = value;
				if (lineGridControl != null) lineGridControl.ShowMinor = value;
			}
		}

		public Boolean ShowMajor {
			get { if (lineGridControl == null) return (true); else return (lineGridControl.ShowMajor); }
			set {
				this.showMajor = value;
				if (lineGridControl != null) lineGridControl.ShowMajor = value;
			}
		}

		public eMouseMoveOperation NoKeyMouseMoveOperation {
			get { return (this.noKeyMouseMoveOperation); }
			set { this.noKeyMouseMoveOperation = value; }
		}

		public eMouseMoveOperation AltKeyMouseMoveOperation {
			get { return (this.altKeyMouseMoveOperation); }
			set { this.altKeyMouseMoveOperation = value; }
		}

		public eMouseMoveOperation CtrlKeyMouseMoveOperation {
			get { return (this.ctrlKeyMouseMoveOperation); }
			set { this.ctrlKeyMouseMoveOperation = value; }
		}

		public double MoveAnimationDuration {
			get { return this.moveAnimationDuration; }
			// Clamped to 0 to 20000 and then pushed to every existing item. For example, -5
			// becomes 0 and 30000 becomes 20000.
			set { if (value < 0.0d) this.moveAnimationDuration = 0.0d;
				else if (value > 20000.0d) this.moveAnimationDuration = 20000.0d;
				else this.moveAnimationDuration = value;
				setMoveAnimationDuration();
			}
		}

		public double TurnDistance {
			get { return (this.turnDistance); }
			set { this.turnDistance = value;
				// Clamped to 1 to 100. This also keeps the divisor in MouseItemMoveTurn above
				// zero.
				if (this.turnDistance < 1.0d) this.turnDistance = 1.0d;
				if (this.turnDistance > 100.0d) this.turnDistance = 100.0d;
			}

		}

		public BcDisplayProfileSet DisplayProfileSet {
			// Write-only. The new set is copied into every existing visual item at once, and items
			// created later pick it up when they are placed.
			set { displayProfileSet = value; setDisplayProfileSet(); }
		}

		public TableControl() :base() {
			uwidth = 1.0d;
			ulength = 1.0d;
			lineGridControl = null;
			overlayRectangle = null;
			visUnits = new List<VisualBlockUnit>();
			visModels = new List<VisualBlockModel>();
			visComponents = new List<VisualComponent>();
			startMouseCapturePanel = new Point(0.0,0.0);
			wayPointMouseCapturePanel0 = startMouseCapturePanel;
			wayPointMouseCapturePanel1 = wayPointMouseCapturePanel0;
			endMouseCapturePanel = new Point(0.0, 0.0);
			itemBeingMovedStartPoint = new Point(0.0, 0.0);
			// Starts from the shared configured profile set until a caller assigns
			// DisplayProfileSet. Width and length of 1 stand in until a game supplies its table
			// size.
			displayProfileSet = BcConfig.Instance.VisualDisplayProfile;
		}


		public void LoadGame(BcGame g) {
			// Clearing the old game first detaches its status handler and removes its visuals, so
			// two games never feed the same canvas.
			UnloadGame();
			game = g;

			unitsForMouseEvents = game.Table.GridMeasurmentUnit;
			// For example, with a grid in centimetres the 24-inch standard height becomes about 61
			// centimetres.
			StandardAlt = MeasurmentUnits.ConvertUnits(24.0d, MeasurmentUnits.eMeasurmentUnits.inches, unitsForMouseEvents);
			game.GameStatus += new EventHandler<GameStatusEventArgs>(GameStatus_EventHandle);
			LoadPropertiesFromGame();


			// Passing a non-zoom, non-model event makes UpdateItemsOnTable run the full rebuild of
			// terrain, counters, units and models.
			UpdateItemsOnTable(GameStatusEventArgs.eGameEvent.ActiveRoundIncreased);

		}


		public void UnloadGame() {
			// RemoveAllUnits takes the visuals out of Children and unlinks them, but leaves the
			// lists alone, so the lists are cleared here afterwards.
			RemoveAllUnits();
			visModels.Clear();
			visUnits.Clear();
			visComponents.Clear();
			if (game != null)
				game.GameStatus -= new EventHandler<GameStatusEventArgs>(GameStatus_EventHandle);
			game = null;
		}

		public void LoadPropertiesFromGame() {

			if (game != null) {
				// Table and grid sizes are turned into points, so canvas coordinates and item
				// positions all use points.
				uwidth = MeasurmentUnits.ConvertUnits(game.Table.Width, game.Table.TableMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
				ulength = MeasurmentUnits.ConvertUnits(game.Table.Length, game.Table.TableMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
				ugridMajor = MeasurmentUnits.ConvertUnits(game.Table.GridMajor, game.Table.GridMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);
				ugridMinor = MeasurmentUnits.ConvertUnits(game.Table.GridMinor, game.Table.GridMeasurmentUnit, MeasurmentUnits.eMeasurmentUnits.points);

				this.Width = uwidth;
				this.Height = ulength;

				this.Background = new SolidColorBrush(game.Table.BaseColor);
				SetOverlay(game.Table.Overlay);
				drawGrid();
				drawOverlay();

			}


		}

		protected override void OnInitialized(EventArgs e) {
			base.OnInitialized(e);
			// Stops items dragged past the table edge from being drawn outside the control.
			this.ClipToBounds = true;
			this.Loaded += new RoutedEventHandler(Loaded_EventHandler);
		}

		public void Loaded_EventHandler(Object sender, RoutedEventArgs e) {
			UpdateMouseStatus(false, new Point(), null);
		}

		private Boolean IsAltKeyDown() {
			// Bit 1 of KeyStates is the Down flag; masking with it ignores the Toggled bit.
			if ((((Byte)Keyboard.GetKeyStates(Key.LeftAlt)) & 1) > 0) return (true);
			if ((((Byte)Keyboard.GetKeyStates(Key.RightAlt)) & 1) > 0) return (true);
			return (false);
		}

		private Boolean IsCtrlKeyDown() {
			if ((((Byte)Keyboard.GetKeyStates(Key.LeftCtrl)) & 1) > 0) return (true);
			if ((((Byte)Keyboard.GetKeyStates(Key.RightCtrl)) & 1) > 0) return (true);
			return (false);

		}

		/// <summary>
		/// Alt is checked first, so holding Alt and Ctrl together picks the Alt operation.
		/// </summary>
		private eMouseMoveOperation MouseMoveOperationFromKeys() {
			if (IsAltKeyDown()) return (AltKeyMouseMoveOperation);
			if (IsCtrlKeyDown()) return (CtrlKeyMouseMoveOperation);
			return (NoKeyMouseMoveOperation);
		}

		private void StartMouseItemMove(Point startPoint, VisualGameItem item) {
			itemBeingMoved = item;
			mouseMoveEnabled = true;
			mouseTurnEnabled = true;
			// The modifier keys held at the moment of the press decide whether this drag may move,
			// turn or do both.
			switch (MouseMoveOperationFromKeys()) {
				case eMouseMoveOperation.Move:
					mouseTurnEnabled = false;
					break;
				case eMouseMoveOperation.Turn:
					mouseMoveEnabled = false;
					break;
				case eMouseMoveOperation.MoveAndTurn:
					break;
			}
			if (itemBeingMoved != null) {
				itemBeingMovedStartPoint = itemBeingMoved.Position.AsPoint();
				mouseMoveItemInteral = itemBeingMoved.CheckMouseClickIsInternal(startPoint);
				// A press on an inner handle turns off both table-level move and turn. Only
				// MouseMoveInternal then acts on later moves.
				if (mouseMoveItemInteral) {
					mouseTurnEnabled = false;
					mouseMoveEnabled = false;
				}
			} else
				mouseMoveItemInteral = false;
			UpdateCursorSelection();
			startMouseCapturePanel = new Point(startPoint.X,startPoint.Y);
			// All tracking points start at the press point, so the first move delta and the first
			// turn vector are measured from where the drag began.
			wayPointMouseCapturePanel0 = new Point(startPoint.X, startPoint.Y);
			wayPointMouseCapturePanel1 = wayPointMouseCapturePanel0;
			endMouseCapturePanel = new Point(startPoint.X, startPoint.Y);
			// The unsnapped heading starts from the item's current angle, so turning continues
			// from its present facing.
			if (itemBeingMoved != null)
				lastWayPointAngle = itemBeingMoved.Angle;
			else
				lastWayPointAngle = 0.0d;
			// Capture keeps mouse moves and the release coming to this canvas even when the
			// pointer leaves it mid-drag.
			CaptureMouse();
		}

		private static double Pythag(double x, double y) {
			return (Math.Sqrt(x * x + y * y));
		}

		private Boolean MouseItemMove(Point point) {
			Boolean itemMoved = false;
			// Moves with no drag in progress are not handled, and OnMouseMove then only hit-tests.
			if (!IsMouseCaptured)
				return (false);
			if (itemBeingMoved == null)
				return (false);

			Boolean turnEnabled = mouseTurnEnabled;

			if (itemBeingMoved != null && mouseMoveItemInteral )
				itemMoved = itemBeingMoved.MouseMoveInternal(point);

			// When moving is allowed, turning is decided again on every move. Holding the Move key
			// now suppresses turning, and otherwise the item's MovementAndTurnEnabled decides,
			// even if the drag began in Move mode.
			if (mouseMoveEnabled) {
				if (MouseMoveOperationFromKeys() == eMouseMoveOperation.Move)
					turnEnabled = false;
				else {
					if (!itemBeingMoved.MovementAndTurnEnabled)
						turnEnabled = false;
					else
						turnEnabled = true;
				}
			}

			// Move-and-turn steers the item along the drag path. Turn-only points the item at the
			// cursor from its own position.
			if (turnEnabled) {
				if (mouseMoveEnabled)
					itemMoved = MouseItemMoveTurn(point);
				else
					itemMoved = MouseItemTurnMoveOnly(point);
			}


			// Only the change since the last applied point is sent as PositionDelta. A move of 0,0
			// does nothing, so repeated events at one spot are not counted as changes.
			if (mouseMoveEnabled) {
				BcPosition delta = new BcPosition(0.0d, 0.0d);
				delta.X = point.X - endMouseCapturePanel.X;
				delta.Y = point.Y - endMouseCapturePanel.Y;
				if (delta.X != 0.0 || delta.Y != 0.0) {
					itemBeingMoved.PositionDelta = delta;
					itemMoved = true;
					endMouseCapturePanel = new Point(point.X, point.Y);
				}
			}

			// Any change marks the game as modified and clears the active state's IsClone flag.
			// The method returns true whenever a drag is active, so the event counts as handled
			// even when nothing moved.
			if (itemMoved) {
				itemBeingMoved.PositionChanged();
				game.IsDirty = true;
				game.ActiveState.IsClone = false;
			}
			return (true);
		}

		// Angle from north
		private double AngleFromXY(double mX, double mY) {
			// Returns a compass bearing with north up and clockwise positive, in screen
			// coordinates where Y grows downward. For example, (1,-1) gives 45, (1,1) gives 135,
			// (-1,1) gives 225 and (-1,-1) gives 315. When mY is 0, (1,0) gives 90 and (-1,0)
			// gives 270.
			double angle = 0.0d;
			if (mX == 0.0d && mY == 0.0d) return (0.0d);
			if (mY == 0.0d)
				angle = (mX >= 0.0d) ? 90 : 270;
			else {
				// Y is negated so that up on screen counts as north. The quadrant fixes below map
				// the atan result, which lies between -90 and 90, onto 0 to 360.
				double xDivY = mX / (-1.0d * mY);
				angle = Math.Atan(xDivY) * BcUtil.RAD_TO_DEG;
				if (mY < 0.0d) {
					if (mX < 0.0d)
						angle += (360.0d);
				} else {
					angle += (180.0d);
				}
			}
			return (angle);
		}

		private Boolean MouseItemMoveTurn(Point point) {
			Boolean ret = false;
			double mX, mY;
			// Maximum degrees of turn per point of drag. With TurnDistance 12 it is 180/(12*72),
			// about 0.208, so a 48-point step can turn the item at most 10 degrees.
			double maxTurnPerUnit = 180.0d/(TurnDistance*72.0d);

			mX = point.X - wayPointMouseCapturePanel0.X;
			mY = point.Y - wayPointMouseCapturePanel0.Y;
			if (mX == 0.0d && mY == 0.0d) return (false);
			double length = Pythag(mX, mY);
			double newAngle = AngleFromXY(mX, mY);
			// The difference is folded into -180 to 180 so the item turns the short way. From 350
			// to a new bearing of 10, -340 becomes 20. From 10 to 350, 340 becomes -20.
			double deltaAngle = newAngle - lastWayPointAngle;
			if (deltaAngle < -180.0d) {
				deltaAngle = 360.0d + deltaAngle;
			} else if (deltaAngle > 180.0d) {
				deltaAngle = 360.0d - deltaAngle;
				deltaAngle *= -1.0d;
			}
			// The turn is capped in proportion to the step length, so short jitters of the mouse
			// cannot spin the item round.
			double limit = length * maxTurnPerUnit;
			if (deltaAngle < 0.0d) {
				limit *= -1.0d;
				if (deltaAngle < limit) deltaAngle = limit;
			} else {
				if (deltaAngle > limit) deltaAngle = limit;
			}
			// The heading is kept within 0 to 360 before snapping. A snapped 360 is stored as 0,
			// so the angle stays in the range 0 to under 360.
			lastWayPointAngle +=  deltaAngle;

			if (lastWayPointAngle < 0.0d) lastWayPointAngle += 360.0d;
			if (lastWayPointAngle > 360.0d) lastWayPointAngle -= 360.0d;
			double snappedAngle = BcCommonUtils.SnapDouble(lastWayPointAngle, SnapAngle);
			if (snappedAngle >= 360.0d || snappedAngle < 0.0d) snappedAngle = 0.0d;
			if (itemBeingMoved.Angle != snappedAngle) {
				itemBeingMoved.Angle = snappedAngle;
				ret = true;
			}
			// The next step measures from this point, so the direction follows the path of the
			// drag rather than its starting point.
			wayPointMouseCapturePanel0 = new Point(point.X,point.Y);
			return (ret);
		}

		private Boolean MouseItemMoveTurnOLD(Point point) {
			Boolean ret = false;
			Boolean turn = true;
			double newAngle = 0.0d;
			double mX, mY;

			if (mouseMoveEnabled) {
				mX = point.X - wayPointMouseCapturePanel0.X;
				mY = point.Y - wayPointMouseCapturePanel0.Y;
			} else {
				mX = point.X - itemBeingMoved.Position.X;
				mY = point.Y - itemBeingMoved.Position.Y;
				if (Pythag(mX, mY) < 300.0d) turn = false;
			}

			if (mX != 0.0d || mY != 0.0d) {
				if (turn) {
					newAngle = AngleFromXY(mX, mY);
	
					double snappedAngle = BcCommonUtils.SnapDouble(newAngle, SnapAngle);
					if (snappedAngle >= 360.0d || snappedAngle < 0.0d) snappedAngle = 0.0d;
					
					if (itemBeingMoved.Angle != snappedAngle) {
						itemBeingMoved.Angle = snappedAngle;
						ret = true;
					}

				}
				mX = point.X - wayPointMouseCapturePanel1.X;
				mY = point.Y - wayPointMouseCapturePanel1.Y;
				if (Pythag(mX, mY) > 50) {
					wayPointMouseCapturePanel0 = wayPointMouseCapturePanel1;
					wayPointMouseCapturePanel1 = new Point(point.X,point.Y);
				}
			}
			return (ret);
		}

		private Boolean MouseItemTurnMoveOnly(Point point) {
			Boolean ret = false;
			double newAngle = 0.0d;
			double mX = point.X - itemBeingMoved.Position.X;
			double mY = point.Y - itemBeingMoved.Position.Y;

			// Within 100 points of the item's position the bearing is ignored, because tiny
			// offsets would swing the facing wildly.
			if (Pythag(mX, mY) < 100.0d) return (false);

			if (mX != 0.0d || mY != 0.0d) {
				newAngle = AngleFromXY(mX, mY);

				double snappedAngle = BcCommonUtils.SnapDouble(newAngle, SnapAngle);
				if (snappedAngle >= 360.0d || snappedAngle < 0.0d) snappedAngle = 0.0d;

				if (itemBeingMoved.Angle != snappedAngle) {
					itemBeingMoved.Angle = snappedAngle;
					ret = true;
				}

			}
			return (ret);
		}

		private Boolean EndItemMove(Point point) {
			// Capture is released even when no item is being dragged, so a stray capture cannot
			// hold on to the mouse.
			if (IsMouseCaptured) ReleaseMouseCapture();
			if (itemBeingMoved == null) return (false);
			// UpdateLinkedItem runs before EndOfMove. The field is cleared last, so the cursor
			// update that follows sees that no drag is active.
			itemBeingMoved.UpdateLinkedItem();
			itemBeingMoved.EndOfMove();
			itemBeingMoved = null;
			UpdateCursorSelection();
			return (true);
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			Point point = e.GetPosition(this);
			VisualGameItem mouseItemUnderTheMouse = null;

			// With no drag, hit-testing finds the item under the pointer for the status. During a
			// drag the dragged item is reported instead.
			if (itemBeingMoved == null) {
				mouseItemUnderTheMouse = HitTest(point);
			} else {
				mouseItemUnderTheMouse = itemBeingMoved;
				e.Handled = MouseItemMove(point);
			}
			UpdateMouseStatus(true, point, mouseItemUnderTheMouse);
			base.OnMouseMove(e);
		}
		protected override void OnMouseEnter(MouseEventArgs e) {
			UpdateCursorSelection();
			Point point = e.GetPosition(this);
			UpdateMouseStatus(true, point, null);
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e) {
			UpdateMouseStatus(false, new Point(), null);
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Hand is shown for handle or move drags, ScrollNE for turn-only drags, Cross while a
		/// selected item waits to be placed, and the default cursor otherwise.
		/// </summary>
		private void UpdateCursorSelection() {
			if (itemBeingMoved != null) {
				if (mouseMoveItemInteral)
					Cursor = Cursors.Hand;
				else {
					if (mouseMoveEnabled )
						Cursor = Cursors.Hand;
					else
						Cursor = Cursors.ScrollNE;
				}
			} else {
				if (ItemToPlaceOnTable())
					Cursor = Cursors.Cross;
				else
					Cursor = null;
			}
		}

		protected Boolean ItemToPlaceOnTable() {
			if (game == null) return (false);
			if (game.SelectedStateStore == null) return (false);
			if (game.SelectedStateStore.IsOnTable) return (false);
			return (true);
		}

		protected override void OnMouseDown(MouseButtonEventArgs e) {
			Point point = e.GetPosition(this);
			// Four cases are checked in order. A click on a selectable item selects it and may
			// start a drag. Holding the Turn keys turns the currently selected item wherever the
			// click lands. With an item waiting to be placed, the click places it. Otherwise the
			// selection is cleared.
			Boolean isTurnOperation = MouseMoveOperationFromKeys() == eMouseMoveOperation.Turn;
			BcState itemState = game?.SelectedStateStore;
			Boolean itemToPlaceOnTable = ItemToPlaceOnTable();
			VisualGameItem mouseItemUnderTheMouse = HitTest(point);
			// A pending placement takes priority over selecting an item under the pointer, so a
			// new piece can be dropped onto occupied ground.
			if (!itemToPlaceOnTable && mouseItemUnderTheMouse != null && mouseItemUnderTheMouse.SelectionEnabled && !isTurnOperation) {
				if (e.ChangedButton == MouseButton.Left) {
					e.Handled = true;
					mouseItemUnderTheMouse.UserSelection();
					if (mouseItemUnderTheMouse.MovementEnabled)
						StartMouseItemMove(point, mouseItemUnderTheMouse);
				}
			} else if (isTurnOperation) {
				VisualGameItem lastSel = FindSelectedGameItem();
				if (lastSel != null) {
					e.Handled = true;
					lastSel.UserSelection();
					if (lastSel.MovementEnabled) {
						StartMouseItemMove(point, lastSel);
						// Calling MouseItemMove right away turns the item toward the click point
						// without waiting for the mouse to move.
						MouseItemMove(point);
					}
				}
			} else if (itemToPlaceOnTable) {
				e.Handled = true;
				// Placement coordinates are always handed to the game in inches, whatever the
				// table's display units.
				double gridPlaceX = MeasurmentUnits.ConvertUnits(point.X, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
				double gridPlaceY = MeasurmentUnits.ConvertUnits(point.Y, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
				game.PlaceOnTable(itemState, true, gridPlaceX, gridPlaceY);
				ShowPlacedHint(itemState);
			} else {
				// Only runs when a game is loaded and none of the earlier cases matched. Clicking
				// empty table then deselects.
				game?.SelectGameItem(null);
			}

			base.OnMouseDown(e);
			// Clicking the table takes keyboard focus, so the arrow, letter and digit keys go to
			// the selected item afterwards.
			Focus();
		}

		private void ShowPlacedHint(BcState itemState) {
			BcHints.eHints hintType = BcHints.eHints.None;
			if (itemState != null) {
				// The unit test compares exact types, so subclasses of BcUnitState do not count.
				// For components, text wins over background, background over counter, and any
				// other component gets the general hint.
				if (itemState.GetType().Equals(typeof(BcUnitState)))
					hintType = BcHints.eHints.Placed_unit;
				else if (itemState is BcComponentState) {
					BcComponentState compState = (BcComponentState)itemState;
					if (compState.Component.FillType == BcComponent.eFillType.Text)
						hintType = BcHints.eHints.Placed_text_component;
					else if (compState.IsBackground)
						hintType = BcHints.eHints.Placed_background_component;
					else if (compState.Component.Type == BcComponent.eType.Counter)
						hintType = BcHints.eHints.Placed_counter;
					else
						hintType = BcHints.eHints.Placed_component;
				}
			}
			BcHintBox.Show(hintType);
		}


		/// <summary>
		/// Converts canvas points to game inches, the same conversion used when placing items.
		/// </summary>
		public Point ConvertToGamePosition(Point p) {
			Point convP = new Point();
			convP.X = MeasurmentUnits.ConvertUnits(p.X, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
			convP.Y = MeasurmentUnits.ConvertUnits(p.Y, MeasurmentUnits.eMeasurmentUnits.points, MeasurmentUnits.eMeasurmentUnits.inches);
			return (convP);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e) {
			Point point = e.GetPosition(this);
			// Handled only when a drag was actually ending, so other releases keep routing
			// normally.
			if (itemBeingMoved != null) e.Handled = EndItemMove(point);
			base.OnMouseUp(e);
		}


		private void UpdateMouseStatus(Boolean hasMouse, Point m, VisualGameItem item) {
			MouseStatusEventArgs mousestat = new MouseStatusEventArgs(MouseStatusEvent);

			if (item != null) mousestat.ItemType = MouseStatusEventArgs.eItemType.MouseOver;

			// If our selected item on the table is not the one we are moving and we are not
			// moving anything then we need to update the status from the selected item
			if (item == null || (item != null && item != itemBeingMoved)) {
				VisualGameItem vgi = FindSelectedGameItem();
				if (vgi != null && vgi != itemBeingMoved) {
					item = vgi;
					mousestat.ItemType = MouseStatusEventArgs.eItemType.Selected;
					mousestat.DistanceFrom = distanceMouseEvent(m, item.Position.AsPoint(), unitsForMouseEvents);
					mousestat.ZIndex = vgi.ItemZIndex;
				}
			} else if (item != null && item == itemBeingMoved) {
				// While dragging, the distance is how far the item has travelled from where the
				// drag started, not how far it is from the pointer.
				mousestat.ItemType = MouseStatusEventArgs.eItemType.Moving;
				mousestat.DistanceFrom = distanceMouseEvent(itemBeingMoved.Position.AsPoint(), itemBeingMovedStartPoint, unitsForMouseEvents);
				mousestat.ZIndex = item.ItemZIndex;
			}

			mousestat.ItemName = MouseDescFromItem(item);
			mousestat.HasMouse = hasMouse;
			if (hasMouse)
				mousestat.TablePosition = new Point(MeasurmentUnits.ConvertUnits(m.X, MeasurmentUnits.eMeasurmentUnits.points, unitsForMouseEvents),
					 MeasurmentUnits.ConvertUnits(m.Y, MeasurmentUnits.eMeasurmentUnits.points, unitsForMouseEvents));

			mousestat.unit = unitsForMouseEvents;
			mousestat.Zoom = this.Zoom;
			// Apparent height shrinks as zoom grows. A standard 24 inches at zoom 100 reads 24,
			// and at zoom 200 reads 12.
			mousestat.Alt = this.StandardAlt * (100.0d / this.Zoom);
			mousestat.ZoomLevel = levZoom;

			RaiseEvent(mousestat);


		}

		private double distanceMouseEvent(Point m, Point p, MeasurmentUnits.eMeasurmentUnits unitsForMouseEvents) {
			double ret = 0.0d;
			double mX, mY;
			mX = m.X - p.X;
			mY = m.Y - p.Y;
			// Coincident points return 0 without taking the square root or converting units.
			if (mX != 0.0d || mY != 0.0d) {
				ret = Pythag(mX, mY);
				ret = MeasurmentUnits.ConvertUnits(ret, MeasurmentUnits.eMeasurmentUnits.points, unitsForMouseEvents);
			}
			return (ret);
		}


		private String MouseDescFromItem(VisualGameItem item) {
			// Non-selectable items, such as terrain outside the terrain round, get a null name. A
			// unit reads as army, model count and name, for example "Army, 12 Name".
			if (item != null && item.SelectionEnabled) {
				StringBuilder outStr = new StringBuilder();
				if (item is VisualBlockUnit) {
					VisualBlockUnit blockUnit = (VisualBlockUnit)item;
					outStr.Append(blockUnit.Unit.Unit.Army.Name);
					outStr.Append(", ");
					outStr.Append(blockUnit.Unit.NumModels.ToString());
					outStr.Append(" ");
					outStr.Append(blockUnit.Unit.DisplayName);
				} else if (item is VisualComponent) {
					VisualComponent visComp = (VisualComponent)item;
					outStr.Append(visComp.Component.IndexedLabel);
				} else if (item is VisualBlockModel) {
					VisualBlockModel visModel = (VisualBlockModel)item;
					outStr.Append(visModel.Model.UnitState.Unit.Army.Name);
					outStr.Append(", ");
					outStr.Append(visModel.Model.UnitState.DisplayName);
					outStr.Append(", ");
					outStr.Append(visModel.Model.IndexedLabel);
				}

				return (outStr.ToString());
			}
			return (null);
		}

		/// <summary>
		/// Dependency property callbacks are static, so this bridges to the instance that owns the
		/// changed value.
		/// </summary>
		private static void PropertyChanged_Zoom(DependencyObject d, DependencyPropertyChangedEventArgs e) {
			TableControl tc = d as TableControl;
			if (tc != null) {
				tc.process_PropertyChanged_Zoom(e);
			}
		}

		private void process_PropertyChanged_Zoom(DependencyPropertyChangedEventArgs e) {
			// The grid is rescaled first, then items may switch zoom band, then the status reports
			// the new zoom with no pointer.
			if (lineGridControl != null) lineGridControl.Zoom = this.Zoom;
			setItemZoomLevel(false);
			UpdateMouseStatus(false, new Point(), null);
		}

		public void GameStatus_EventHandle(Object sender, GameStatusEventArgs e) {
			UpdateItemsOnTable(e.GameEvent);
		}

		protected override void OnKeyDown(KeyEventArgs e) {
			// Keys pressed with Alt or Ctrl are left alone, so modifier shortcuts pass through to
			// other handlers.
			if (IsAltKeyDown()) return;
			if (IsCtrlKeyDown()) return;
			switch (e.Key) {
				// Tab is swallowed so that focus stays on the table.
				case Key.Tab:
					e.Handled = true;
					break;
				case Key.Left:
				case Key.Up:
				case Key.Right:
				case Key.Down:
					// Every movement key is marked handled even when nothing is selected, because
					// HandleKeyMoveSelectedItem always returns true.
					e.Handled = HandleKeyMoveSelectedItem(e.Key, 0.0d);
					break;
				case Key.W:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 0.0d);
					break;
				case Key.A:
					e.Handled = HandleKeyMoveSelectedItem(Key.Left, 0.0d);
					break;
				case Key.D:
					e.Handled = HandleKeyMoveSelectedItem(Key.Right, 0.0d);
					break;
				case Key.X:
					e.Handled = HandleKeyMoveSelectedItem(Key.Down, 0.0d);
					break;
				case Key.Q:
				case Key.Oem4:
					e.Handled = HandleKeyMoveSelectedItem(Key.Q, 0.0d);
					break;
				case Key.E:
				case Key.Oem6:
					e.Handled = HandleKeyMoveSelectedItem(Key.E, 0.0d);
					break;
				case Key.Z:
					e.Handled = HandleKeyMoveSelectedItem(Key.Z, 0.0d);
					break;
				case Key.C:
					e.Handled = HandleKeyMoveSelectedItem(Key.C, 0.0d);
					break;
				case Key.S:
					e.Handled = HandleKeyMoveSelectedItem(Key.S, 0.0d);
					break;
				// Digit keys move forward by that many units. 0 passes a quantity of 0, the same
				// as the Up arrow and W.
				case Key.D0:
				case Key.NumPad0:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 0.0d);
					break;
				case Key.D1:
				case Key.NumPad1:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 1.0d);
					break;
				case Key.D2:
				case Key.NumPad2:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 2.0d);
					break;
				case Key.D3:
				case Key.NumPad3:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 3.0d);
					break;
				case Key.D4:
				case Key.NumPad4:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 4.0d);
					break;
				case Key.D5:
				case Key.NumPad5:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 5.0d);
					break;
				case Key.D6:
				case Key.NumPad6:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 6.0d);
					break;
				case Key.D7:
				case Key.NumPad7:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 7.0d);
					break;
				case Key.D8:
				case Key.NumPad8:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 8.0d);
					break;
				case Key.D9:
				case Key.NumPad9:
					e.Handled = HandleKeyMoveSelectedItem(Key.Up, 9.0d);
					break;
				default:
					break;
			}

			base.OnKeyDown(e);
		}

		protected override void OnKeyUp(KeyEventArgs e) {
			switch (e.Key) {
				case Key.Delete:
					e.Handled = true;
					// Deletion acts on key release, so holding Delete removes one item and does
					// not repeat.
					HandleDeleteSelectedItem();
					break;
				default:
					break;
			}
			base.OnKeyUp(e);
		}

		public void SelectedGameItemKeyMove(MeasurmentUnits.eDirection dir, double quantity) {
			// Keyboard moves are ignored during a mouse drag, so the two kinds of move never
			// overlap.
			if (IsMouseCaptured || itemBeingMoved != null) return;
			VisualGameItem item = FindSelectedGameItem();
			if (item != null && item.MovementEnabled)
				item.UserKeyMove(dir, quantity);
		}

		private Boolean HandleKeyMoveSelectedItem(Key k, double quantity) {
			MeasurmentUnits.eDirection dir = MeasurmentUnits.eDirection.Forwards;
			switch (k) {
				case Key.Left:
					dir = MeasurmentUnits.eDirection.Left;
					break;
				case Key.Up:
					dir = MeasurmentUnits.eDirection.Forwards;
					break;
				case Key.Right:
					dir = MeasurmentUnits.eDirection.Right;
					break;
				case Key.Down:
					dir = MeasurmentUnits.eDirection.Backwards;
					break;
				case Key.Q:
					dir = MeasurmentUnits.eDirection.AntiClockwise;
					break;
				case Key.E:
					dir = MeasurmentUnits.eDirection.Clockwise;
					break;
				case Key.Z:
					dir = MeasurmentUnits.eDirection.WheelAntiClockwise;
					break;
				case Key.C:
					dir = MeasurmentUnits.eDirection.WheelClockwise;
					break;
				case Key.S:
					dir = MeasurmentUnits.eDirection.Flip;
					break;
			}

			SelectedGameItemKeyMove(dir, quantity);
			// Keys without a case fall back to Forwards, but only mapped keys reach this method
			// from OnKeyDown.
			return (true);

		}

		private void HandleDeleteSelectedItem() {
			// The item is deselected before it is removed, so no selection is left pointing at
			// something off the table.
			BcState item = game.GetSelectedGameItem();
			if (item != null && item.IsOnTable) {
				game.SelectGameItem(null);
				game.RemoveFromTable(item);
			}
		}

		VisualGameItem itemUnderHitTest;

		private VisualGameItem HitTest(Point point) {
			// The callback below stores its result in itemUnderHitTest, so the field is reset
			// first to give null when nothing is hit.
			itemUnderHitTest = null;
			VisualTreeHelper.HitTest(this, null, HitTestResultCallback, new PointHitTestParameters(point));
			return (itemUnderHitTest);
		}



		public HitTestResultBehavior HitTestResultCallback(HitTestResult result) {
			if (result != null) {
				// WPF reports hits from the top of the visual stack down, so stopping at the first
				// selectable item's drawing returns the topmost pickable item. The canvas itself
				// and non-selectable items are skipped.
				if (result.VisualHit != this) {
					DrawingVisual visual = result.VisualHit as DrawingVisual;
					if (visual != null) {
						VisualGameItem parent = visual.Parent as VisualGameItem;
						if (parent != null && parent.SelectionEnabled == true) {
							itemUnderHitTest = parent;
							return (HitTestResultBehavior.Stop);
						}
					}
				}
			}
			return (HitTestResultBehavior.Continue);

		}




		private void drawGrid() {

			// Each call replaces the grid with a fresh control built from the current sizes and
			// settings, so changes to the table take full effect.
			if (lineGridControl != null && Children.Contains(lineGridControl)) {
				Children.Remove(lineGridControl);
			}
			lineGridControl = new LineGridControl();
			lineGridControl.Width = uwidth;
			lineGridControl.Height = ulength;
			lineGridControl.HideMinor = hideMinor;
			lineGridControl.ShowMajor = showMajor;
			lineGridControl.ShowMinor = showMinor;
			this.Children.Add(lineGridControl);
			Canvas.SetTop(lineGridControl, 0.0d);
			Canvas.SetLeft(lineGridControl, 0.0d);
			// The z-index keeps the grid in a fixed layer relative to the items, which use their
			// own ZPOS and level z-indexes.
			Canvas.SetZIndex(lineGridControl,VisualGameItem.ZPOS_Grid);
			lineGridControl.GridMajor = ugridMajor;
			lineGridControl.GridMinor = ugridMinor;
			if (game != null) {
				lineGridControl.WidthFactor = game.Table.GridWidth;
				lineGridControl.Tone = game.Table.GridTone;
			}
			lineGridControl.Zoom = Zoom;

		}

		private void SetOverlay(BcTable.eOverlay ol) {
			switch (ol) {
				case BcTable.eOverlay.Lightest:
					overlayOpacity = 0.3d;
					overlayColor = Color.FromRgb(255, 255, 255);
					break;
				case BcTable.eOverlay.Lighter:
					overlayOpacity = 0.2d;
					overlayColor = Color.FromRgb(255, 255, 255);
					break;
				case BcTable.eOverlay.Slightly_Lighter:
					overlayOpacity = 0.1d;
					overlayColor = Color.FromRgb(255, 255, 255);
					break;
				case BcTable.eOverlay.Slightly_Darker:
					overlayOpacity = 0.1d;
					overlayColor = Color.FromRgb(0, 0, 0);
					break;
				case BcTable.eOverlay.Darker:
					overlayOpacity = 0.2d;
					overlayColor = Color.FromRgb(0, 0, 0);
					break;
				case BcTable.eOverlay.Darkest:
					overlayOpacity = 0.3d;
					overlayColor = Color.FromRgb(0, 0, 0);
					break;
				default:
					// Any other overlay value gets zero opacity, so drawOverlay removes the tint
					// rather than drawing it.
					overlayColor = Color.FromRgb(32, 32, 32);
					overlayOpacity = 0.0d;
					break;
			}
		}

		private void drawOverlay() {
			if (overlayRectangle != null && Children.Contains(overlayRectangle)) {
				Children.Remove(overlayRectangle);
			}

			// With zero opacity the old rectangle is removed and none is drawn.
			if (overlayOpacity <= 0.0d) {
				overlayRectangle = null;
				return;
			} else {
				overlayRectangle = new Rectangle();
				overlayRectangle.Width = uwidth;
				overlayRectangle.Height = ulength;
				overlayRectangle.Fill = new SolidColorBrush(overlayColor);
				overlayRectangle.Opacity = overlayOpacity;
				this.Children.Add(overlayRectangle);
				Canvas.SetTop(overlayRectangle, 0.0d);
				Canvas.SetLeft(overlayRectangle, 0.0d);
				// Set one step below bird-level terrain, so the tint sits under that layer and
				// above lower layers.
				Canvas.SetZIndex(overlayRectangle, VisualGameItem.ZPOS_Terrain + BcPosition.LevelToZIndex(BcPosition.eLevel.Bird) - 1);
			}
		}

		private void setItemZoomLevel(Boolean forceChange) {
			BcDisplayProfile.eZoomLevel oldZoomLevel = levZoom;
			if (hardCodeZoomLevel) {
				levZoom = hardCodedZoomLevel;
			} else {
				levZoom = displayProfileSet.ZoomLevelFromZoom(Zoom);
			}
			// Crossing into another zoom band resets any user combo override, so the new band's
			// profile decides again.
			if (oldZoomLevel != levZoom)
				displayProfileSet.OverRideUnitModelCombo = BcDisplayProfile.eUnitModelCombo.Whatever;

			foreach (VisualBlockUnit u in visUnits) {
				u.ZoomLevel = levZoom;
				if (forceChange) u.ForceReDraw();
			}

			foreach (VisualBlockModel m in visModels) {
				m.ZoomLevel = levZoom;
				if (forceChange) m.ForceReDraw();
			}

			foreach (VisualComponent c in visComponents) {
				c.ZoomLevel = levZoom;
				if (forceChange) c.ForceReDraw();
			}
			// ZoomChanged only refreshes models, because the unit-or-model display choice depends
			// on the zoom band.
			UpdateItemsOnTable(GameStatusEventArgs.eGameEvent.ZoomChanged);

			if (ActiveUnitModelComboChanged != null)
				ActiveUnitModelComboChanged(this, EventArgs.Empty);
		}

		private void setDisplayProfileSet() {
			foreach (VisualBlockUnit u in visUnits) {
				u.DisplayProfileSet = displayProfileSet;
			}

			foreach (VisualBlockModel m in visModels) {
				m.DisplayProfileSet = displayProfileSet;
			}

			foreach (VisualComponent ct in visComponents) {
				ct.DisplayProfileSet = displayProfileSet;
			}
		}

		private void setMoveAnimationDuration() {
			foreach (VisualBlockUnit u in visUnits) {
				u.MoveAnimationDuration = MoveAnimationDuration;
			}

			foreach (VisualBlockModel m in visModels) {
				m.MoveAnimationDuration = MoveAnimationDuration;
			}

			foreach (VisualComponent c in visComponents) {
				c.MoveAnimationDuration = MoveAnimationDuration;
			}

		}




		private VisualBlockUnit FindUnit(BcUnitState u) {
			foreach (VisualBlockUnit block in visUnits) {
				if (block.Match(u))
					return (block);
			}
			return (null);
		}

		private VisualBlockModel FindModel(BcModelState u) {
			foreach (VisualBlockModel block in visModels) {
				if (block.Match(u))
					return (block);
			}
			return (null);
		}

		private VisualComponent FindComponent(BcComponentState cs) {
			foreach (VisualComponent ct in visComponents) {
				if (ct.Component == cs)
					return (ct);
			}
			return (null);

		}

		/// <summary>
		/// Models are searched first, then units, then components. The first selected one found is
		/// returned.
		/// </summary>
		public VisualGameItem FindSelectedGameItem() {
			foreach (VisualBlockModel m in visModels) {
				if (m.IsSelected) return (m);
			}
			foreach (VisualBlockUnit u in visUnits) {
				if (u.IsSelected) return (u);
			}
			foreach (VisualComponent ct in visComponents) {
				if (ct.IsSelected) return (ct);
			}
			return (null);
		}


		private void PlaceUnitOnTable(BcUnitState u, Boolean itemsMovementEnabled) {
			VisualBlockUnit newVisUnit = new VisualBlockUnit();
			newVisUnit.DisplayProfileSet = displayProfileSet;
			newVisUnit.IconMode = false;
			newVisUnit.ZoomLevel = levZoom;
			newVisUnit.MoveAnimationDuration = MoveAnimationDuration;
			newVisUnit.Unit = u;
			newVisUnit.MovementEnabled = itemsMovementEnabled;
			// Each visual is added to its list and to Children together, and all removal paths
			// take it out of both.
			visUnits.Add(newVisUnit);
			Children.Add(newVisUnit);
		}

		private void PlaceModelOnTable(BcModelState m, Boolean itemsMovementEnabled) {
			VisualBlockModel newVisModel = new VisualBlockModel();
			newVisModel.DisplayProfileSet = displayProfileSet;
			newVisModel.IconMode = false;
			newVisModel.ZoomLevel = levZoom;
			newVisModel.MoveAnimationDuration = MoveAnimationDuration;
			newVisModel.Model = m;
			newVisModel.MovementEnabled = itemsMovementEnabled;
			visModels.Add(newVisModel);
			Children.Add(newVisModel);
		}

		private void PlaceComponentOnTable(BcComponentState cs, Boolean selectionEnabled, Boolean itemsMovementEnabled) {
			VisualComponent newVisComponent = new VisualComponent();
			newVisComponent.DisplayProfileSet = displayProfileSet;
			newVisComponent.IconMode = false;
			newVisComponent.ZoomLevel = levZoom;
			newVisComponent.MoveAnimationDuration = MoveAnimationDuration;
			newVisComponent.Component = cs;
			newVisComponent.SelectionEnabled = selectionEnabled;
			newVisComponent.MovementEnabled = itemsMovementEnabled;
			// Components are told to update on creation, unlike units and models, which are drawn
			// from their assigned state.
			newVisComponent.SignalUpdate();
			visComponents.Add(newVisComponent);
			Children.Add(newVisComponent);
		}


		private void UpdateUnitsOnTable(BcArmyState armyState, GameStatusEventArgs.eGameEvent gameEvent) {
			VisualBlockUnit visUnit;
			// A locked active state places or refreshes every unit with movement disabled.
			Boolean itemsMovementEnabled = !game.ActiveState.IsLocked;
			foreach (BcUnitState unit in armyState.Units) {
				visUnit = FindUnit(unit);
				if (visUnit == null) {
					if (unit.IsOnTable) PlaceUnitOnTable(unit, itemsMovementEnabled);
				} else {
					// Units no longer on the table lose their visual. The others are refreshed and
					// take the current lock state.
					if (!unit.IsOnTable) {
						visUnit.Unlink();
						Children.Remove(visUnit);
						visUnits.Remove(visUnit);
					} else {
						visUnit.MovementEnabled = itemsMovementEnabled;
						visUnit.UpdateFromUnitState(unit, true, gameEvent);
					}
				}
			}
		}

		private void UpdateUnitsOnTable(GameStatusEventArgs.eGameEvent gameEvent) {
			if (game.ActiveState != null) {
				UpdateUnitsOnTable(game.ActiveState.ArmyA, gameEvent);
				UpdateUnitsOnTable(game.ActiveState.ArmyB, gameEvent);
			}
		}

		private void UpdateModelsOnTable(GameStatusEventArgs.eGameEvent gameEvent) {

			BcDisplayProfile currentDisplayProfile = displayProfileSet.Profile(levZoom);

			foreach (VisualBlockModel m in visModels) {
				// Mark and sweep: every model visual starts marked, models still shown are
				// unmarked below, and RemoveAllMarkedModels deletes the rest.
				m.mark = true;
			}

			if (game != null && game.ActiveState != null) {
				UpdateModelsOnTable(game.ActiveState.ArmyA, gameEvent, currentDisplayProfile);
				UpdateModelsOnTable(game.ActiveState.ArmyB, gameEvent, currentDisplayProfile);
			}

			RemoveAllMarkedModels();
		}

		private void UpdateModelsOnTable(BcArmyState armyState, GameStatusEventArgs.eGameEvent gameEvent, BcDisplayProfile currentDisplayProfile) {
			VisualBlockModel visModel;
			Boolean itemsMovementEnabled = !game.ActiveState.IsLocked;

			foreach (BcUnitState unit in armyState.Units) {
				if (unit.IsOnTable) {
					BcDisplayProfile.eUnitModelCombo combo = currentDisplayProfile.UnitModelCombo(unit.Formation, unit.IsActsAsModel());
					// Under a UnitOnly combo no models are visited, so this unit's model visuals
					// stay marked and are removed.
					if (combo != BcDisplayProfile.eUnitModelCombo.UnitOnly) {
						foreach (BcModelState model in unit.Models) {
							if (model.IsOnTable) {
								visModel = FindModel(model);
								// A destroyed model is sent to the box and its visual is left
								// marked, so it disappears in the sweep.
								if (model.IsDestroyed) {
									model.IsInBox = true;
								} else if (visModel == null) {
									PlaceModelOnTable(model, itemsMovementEnabled);
								} else {
									visModel.mark = false;
									visModel.MovementEnabled = itemsMovementEnabled;
									visModel.UpdateFromModelState(model, true, gameEvent);
								}
							}
						}
					}
				}
			}
		}


		private void RemoveAllMarkedModels() {
			List<VisualBlockModel> remList = new List<VisualBlockModel>();

			// Removals are collected first, because removing from visModels while iterating over
			// it would break the foreach.
			foreach (VisualBlockModel m in visModels) {
				if (m.mark)
					remList.Add(m);
			}

			foreach (VisualBlockModel m in remList) {
				m.Unlink();
				Children.Remove(m);
				visModels.Remove(m);
			}
		}

		private void RemoveAllUnits() {
			// Unlinks and detaches every visual but leaves the lists to the caller. UnloadGame
			// clears them next.
			foreach (VisualBlockModel m in visModels) {
				m.Unlink();
				Children.Remove(m);
			}

			foreach (VisualBlockUnit u in visUnits) {
				u.Unlink();
				Children.Remove(u);
			}

			foreach (VisualComponent c in visComponents) {
				c.Unlink();
				Children.Remove(c);
			}

		}

		private void UpdateComponentStatesOnTable(GameStatusEventArgs.eGameEvent gameEvent, BcComponentStateList compList) {
			// And Remove Components
			int idx;
			int n = visComponents.Count;

			// Terrain can be selected only during the terrain round. With no active state terrain
			// can still be moved.
			Boolean terrainSelectable = (game.ActiveRound == BcGame.TERRAIN_ROUND);
			Boolean itemsMovementEnabled = game.ActiveState == null || !game.ActiveState.IsLocked;

			// The loop runs backwards so that RemoveAt never shifts an element that has not yet
			// been visited.
			for (idx = n - 1; idx >= 0; idx--) {
				if (visComponents[idx].Component.Type == BcComponent.eType.Terrain) {
					if (visComponents[idx].Component.IsInBox) {
						visComponents[idx].Unlink();
						Children.Remove(visComponents[idx]);
						visComponents.RemoveAt(idx);
					} else {
						visComponents[idx].SelectionEnabled = terrainSelectable;
						visComponents[idx].MovementEnabled = itemsMovementEnabled;
						visComponents[idx].UpdateGameEvent(gameEvent);
					}
				}
			}

			// Add New Components
			foreach (BcComponentState comp in compList.Items) {
				if (comp.IsOnTable) {
					VisualComponent visComp = FindComponent(comp);
					if (visComp == null) {
						PlaceComponentOnTable(comp, terrainSelectable, itemsMovementEnabled);
					}
				}
			}
		}

		private void UpdateCounterStatesOnTable(GameStatusEventArgs.eGameEvent gameEvent, BcComponentStateList compList) {
			Boolean removeCounter;
			// Counters can be selected from the deployment round on. They are removed when boxed
			// or when missing from the active state's counter list.
			Boolean counterSelectable = (game.ActiveRound >= BcGame.DEPLOYMENT_ROUND);
			Boolean itemsMovementEnabled = !game.ActiveState.IsLocked;

			// And Remove Components
			int idx;
			int n = visComponents.Count;

			for (idx = n - 1; idx >= 0; idx--) {
				if (visComponents[idx].Component.Type == BcComponent.eType.Counter) {
					removeCounter = visComponents[idx].Component.IsInBox;
					// A counter that is not boxed is also removed when the current state's list no
					// longer holds it, for example after switching to a state without it.
					if (!removeCounter) removeCounter = !compList.IsInList(visComponents[idx].Component);
					if (removeCounter) {
						visComponents[idx].Unlink();
						Children.Remove(visComponents[idx]);
						visComponents.RemoveAt(idx);
					} else {
						visComponents[idx].SelectionEnabled = counterSelectable;
						visComponents[idx].MovementEnabled = itemsMovementEnabled;
						visComponents[idx].UpdateGameEvent(gameEvent);
					}
				}
			}

			// Add New Components
			foreach (BcComponentState comp in compList.Items) {
				if (comp.IsOnTable) {
					VisualComponent visComp = FindComponent(comp);
					if (visComp == null) {
						PlaceComponentOnTable(comp, counterSelectable, itemsMovementEnabled);
					}
				}
			}

		}



		private void UpdateItemsOnTable(GameStatusEventArgs.eGameEvent gameEvent) {
			// Zoom and model placement events only affect models. Every other event rebuilds
			// terrain, counters, units and models, then refreshes the cursor because placement may
			// have finished.
			if (gameEvent == GameStatusEventArgs.eGameEvent.ZoomChanged ||
				 gameEvent == GameStatusEventArgs.eGameEvent.ModelRemovedFromTable ||
				 gameEvent == GameStatusEventArgs.eGameEvent.ModelPlacedOnTheTable) {
				UpdateModelsOnTable(gameEvent);
			} else {
				UpdateComponentStatesOnTable(gameEvent, game.Terrain);
				if (game.ActiveState != null) {
					UpdateCounterStatesOnTable(gameEvent, game.ActiveState.Counters);
				}

				UpdateUnitsOnTable(gameEvent);
				UpdateModelsOnTable(gameEvent);
				UpdateCursorSelection();
			}
		}
	}

}
