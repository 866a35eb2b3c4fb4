using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.ComponentModel;

namespace lanbevo
{
	/// <summary>
	/// VisualGameItem is the base class that is used for drawing game items as visual frameowrk elements
	/// NOTE: Arguably this class is poorly named. VisualGameItem is the wrapper or container for a drawn GameItem, whereas the two terms 
	///  VisualGameItem and GameItem suggest to me just the opposite (in the way Window and Visual suggests the former is the container for the later).
	///  However I no longer think this is important and am not in a hurry to rename stuff all over the place
	///  
	/// Note that for performance reasons, the component bitmaps are isued asis, and not necessarily copied first.
	/// This has bear fruit for e.g. composed components of dynamic bitmaps.
	/// </summary>
	public abstract class VisualGameItem : FrameworkElement
	{
		#region General
		/// <summary>
		/// Milliseconds; moves use it as 100% of the timeline, and the turn phases are fixed
		/// percentages of it.
		/// </summary>
		public const double DEFAULT_ANIMATION_DURATION = 500;

		/// <summary>
		/// Z-order bands for Panel.SetZIndex. Items with a higher value are drawn over items with a
		/// lower value, so units (3000) sit above the grid (2000) and terrain (1000).
		/// </summary>
		public const int ZPOS_Terrain = 1000;
		public const int ZPOS_Grid = 2000;
		public const int ZPOS_Units = 3000;
		public const int ZPOS_Effects = 4000;
		public const int ZPOS_Annotations = 5000;
		public const int ZPOS_Controls = 6000;
        
        /// <summary>
        /// Shared counter across all instances. The first item gets 1. It feeds makeInternalName,
        /// so every item gets distinct animation target names.
        /// </summary>
        private static int gameID = 0;
        private static int getNextID()
        {
            gameID ++;
            return gameID;
        }
        
		#region Initialization & Destruction

		public VisualGameItem()
		{
			// Taken once per instance. The RegisterName calls in ChangePositionAnimate depend on
			// this value being unique per item.
			itemInternalID = getNextID();
			// The VisualCollection is parented to this element. DrawingVisuals added to it become
			// visual children, exposed through VisualChildrenCount and GetVisualChild.
			_children = new VisualCollection(this);

			// some value setting ...probably unecessary because we set them in the Query/End()
			iconMode = true;
			zoomLevel = BcDisplayProfile.eZoomLevel.Near;
			visOpacity = 1;
			itemZIndex = ZPOS_Terrain;

			itemShape = eItemShape.Rectangle;
			movementEnabled = true;
			movementAndTurnEnabled = true;
			selectionEnabled = true;
			hasDrawn = false;
			linkedItem = null;
			dimension.X = 50;
			dimension.Y = 50;
			isRollOver = false;
			isSelected = false;

			translateTransform = new TranslateTransform();
			rotateTransform = new RotateTransform();
			transformGroup = new TransformGroup();
			// Order matters: rotate first, then translate. The item turns about its own centre in
			// local space before it is moved to its table position.
			transformGroup.Children.Add(rotateTransform);
			transformGroup.Children.Add(translateTransform);
		}
		/// <summary>
		/// Detaches from the linked item's PropertyChanged so the model's event no longer calls
		/// back into this instance.
		/// </summary>
		~VisualGameItem()
		{
			RemoveLinkedItem();
		}
		public void Unlink()
		{
			RemoveLinkedItem();
		}
		public string makeInternalName(string s)
		{
			return s +itemInternalID.ToString();
		}
		#endregion
		#endregion

		#region Graphic support  utilities
		/// <summary>
		/// Linear interpolation with level read as a percentage. For example, min 5, max 15, level
		/// 50 gives 10.
		/// </summary>
		private static double calcPercRange(double min, double max, double level)
		{
			double range = max - min;
			return (level/100.0) * range + min;
		}

		/// <summary>
		/// A level of 0 or a depth of 0 removes the shadow entirely. Otherwise the depth ranges
		/// over ±50% of depth and the opacity over 0.3..0.7 with level. For example, depth 10 at
		/// level 100 gives depth 15 and opacity 0.7.
		/// </summary>
		protected void Draw_Shadow(double level, double depth)
		{
			double adjDepth = depth;
			if (level == 0) adjDepth = 0;

			if (adjDepth == 0)
			{
				shadowEffect = null;
				this.BitmapEffect = null;
				return;
			}

			// NOTE: if we use one shadow should we use one for all?
			if (shadowEffect == null)
				shadowEffect = new DropShadowBitmapEffect();

			double depthRange = adjDepth/2.0;
			adjDepth = calcPercRange(adjDepth - depthRange, adjDepth + depthRange, level);
			double opacity = calcPercRange(0.3, 0.7, level);

			shadowEffect.ShadowDepth = adjDepth;
			shadowEffect.Opacity = opacity;
			shadowEffect.Softness = 0.9;

			// The base light direction of 315 is turned with the item so the shadow stays
			// consistent on screen. For example, A = 90 gives 405, which wraps to 45. A single
			// subtraction only normalises angles below 405.
			double dir = 315 + position.A;
			if (dir >= 360) dir -= 360;
			shadowEffect.Direction = dir;			//315

			if (this.BitmapEffect != shadowEffect)
				this.BitmapEffect = shadowEffect;
		}


		#endregion
		#region Graphic support functions

		private void RecolorDrawingGroup(DrawingGroup drawingGroup, Color recolor)
		{
			foreach (Drawing dg in drawingGroup.Children)
			{
				GeometryDrawing gd = dg as GeometryDrawing;
				if (gd != null)
				{
					if (gd.Brush != null)
						gd.Brush = new SolidColorBrush(recolor);
					var pen = gd.Pen;
					if (pen != null)
						pen.Brush = new SolidColorBrush(recolor);
				}
			}
		}

		protected void Draw_XAML(BcComponent comp, DrawingVisual v, Rect boundingRect, double opacity, Color? recolor)
		{
			if (comp.XamlCodeDrawingGroupObject == null) return;

			// What we need to do is apply the Image.Filloption manually
			DrawingGroup drawingGroup = comp.XamlCodeDrawingGroupObject.CloneCurrentValue();

			if (recolor !=null)
				RecolorDrawingGroup(drawingGroup, recolor.Value);

			double percFill = comp.VectorFillPercent/100.0;
			// Fill percentages below 9% or above 100% fall back to a full fill.
			if (percFill < 0.09 || percFill > 1 ) percFill = 1;

			// The inset is split evenly on both sides. For example, width 100 at 50% fill gives l
			// = 25 and a destination width of 50.
			double l = (boundingRect.Width - boundingRect.Width * percFill)/2.0;
			double t = (boundingRect.Height - boundingRect.Height * percFill)/2.0;
			Rect dest = new Rect(boundingRect.Left+l, boundingRect.Top +t, boundingRect.Width - (l+l), boundingRect.Height - (t+t));
			if (dest.Width < 1) dest.Width = 1;
			if (dest.Height < 1) dest.Height = 1;

			Rect source = drawingGroup.Bounds;
			// Clamped to 1 so the scale divisions below never divide by zero for a degenerate
			// drawing.
			if (source.Width < 1) source.Width = 1;
			if (source.Height < 1) source.Height = 1;

			// create a: tranform that has both srcale and translate - in that order
			TransformGroup tg = new TransformGroup();
			TranslateTransform tt = new TranslateTransform();
			tg.Children.Add(tt);
			ScaleTransform st = new ScaleTransform();
			tg.Children.Add(st);

			// assume defaults as fill 
			double scaleLeft = dest.Left;
			double scaleTop = dest.Top;
			double xScaleFactor = 1.0;
			double yScaleFactor = 1.0;
			xScaleFactor = dest.Width / source.Width;

			yScaleFactor = dest.Height / source.Height;

			switch(comp.ImageFillOption)
			{
			// Uniform uses the smaller factor and centres the spare space. For example, source
			// 200x100 into a 100x100 destination gives x 0.5 and y 1. Both become 0.5, and the top
			// is offset by (100 - 50) / 2 = 25.
			case BcComponent.eImageFillOption.Uniform:
				if (xScaleFactor != yScaleFactor)
					{
						if (xScaleFactor < yScaleFactor)		// its too tall - scale by width
						{
							yScaleFactor = xScaleFactor;
							scaleTop += (dest.Height - (source.Height * yScaleFactor))/2.0; 
						}
						else
						{
							xScaleFactor = yScaleFactor;
							scaleLeft += (dest.Width - (source.Width * xScaleFactor))/2.0; 
						}
					}
				break;
			// UniformToFill uses the larger factor, so the drawing overflows the destination on
			// one axis. The offset is negative, which keeps it centred.
			case BcComponent.eImageFillOption.UniformToFill:
				if (xScaleFactor != yScaleFactor)
				{
					if (xScaleFactor > yScaleFactor)		// its too wide - scale by height
						{
							yScaleFactor = xScaleFactor;
							scaleTop += (dest.Height - (source.Height * yScaleFactor))/2.0; 
						}
						else
						{
							xScaleFactor = yScaleFactor;
							scaleLeft += (dest.Width - (source.Width * xScaleFactor))/2.0; 
						}
					}
				break;
			}

			tt.X = (source.Left * -1) + scaleLeft;
			tt.Y = (source.Top * -1) + scaleTop;

			st.ScaleX = xScaleFactor;
			st.ScaleY = yScaleFactor;

			st.CenterX = scaleLeft;
			st.CenterY = scaleTop;

			drawingGroup.Transform = tg;

			DrawingContext dc = v.RenderOpen();
			using (dc)
			{
				dc.PushOpacity(opacity);
				dc.DrawDrawing(drawingGroup);
				dc.Pop();
			}
		}

		protected void Draw_Image(BcComponent comp, DrawingVisual v, Rect boundingRect, BitmapImage bitmapImage, bool forceRect)
		{
			// Check if a picture has been defined.
			if (bitmapImage == null) return;

			// Simulate a background image by drawing an Image on the shape
			ImageBrush imageBrush = new ImageBrush(bitmapImage);

			// Adjust the fill option to the source bitmap and draw it on the shape
			// NOTE the control over resolution in this aspect is totally lost. I guess the V1.2 fix is to render this scalable too
			switch (comp.ImageFillOption)
			{
			case BcComponent.eImageFillOption.Fill:
				imageBrush.Stretch = Stretch.Fill;
				break;
			case BcComponent.eImageFillOption.Uniform:
				imageBrush.Stretch = Stretch.Uniform;
				break;
			case BcComponent.eImageFillOption.UniformToFill:
				imageBrush.Stretch = Stretch.UniformToFill;
				break;
			// The tile size is the bitmap's own size in absolute units, so the tiles repeat at
			// image size rather than stretching to the shape.
			case BcComponent.eImageFillOption.Tile:
				imageBrush.Stretch = Stretch.UniformToFill;
				imageBrush.TileMode = TileMode.Tile; // TileMode.Tile, FlipX .. FlipXY
				imageBrush.ViewportUnits = BrushMappingMode.Absolute;
				imageBrush.Viewport = new Rect(0,0,bitmapImage.Width,bitmapImage.Height);	// all the tiling copies are the same size as the image
				break;
			}

			Pen pen = null;
			DrawingContext dc = v.RenderOpen();
			using(dc)
			{
				// Ellipse and Rounded_Rectangle are both drawn as an ellipse here. forceRect
				// overrides the shape.
				if (itemShape == eItemShape.Rectangle || forceRect)
				{
					dc.DrawRectangle(imageBrush, pen, boundingRect);
				}
				else
				{
					Point centerPoint;
					double xradius, yradius;
					
					centerPoint = new Point((boundingRect.Left + boundingRect.Right)/2, (boundingRect.Top + boundingRect.Bottom)/2);
					xradius = boundingRect.Width/2;		// NOTE: for ellipse this doesn't matter, but for icons UseDimensionsForBounds false, the bounding rect may not equate to the dimensions
					yradius = boundingRect.Height/2;
					dc.DrawEllipse(imageBrush, pen, centerPoint, xradius, yradius);
				}
			}
		}

		protected void RemoveVisual(ref DrawingVisual v)
		{
			if (v != null)
			{
				_children.Remove(v);
				v = null;
			}
		}

		/// <summary>
		/// Creates and attaches the visual only once. Later calls reuse it, and only its opacity is
		/// refreshed.
		/// </summary>
		protected void SetUpVisual(ref DrawingVisual v)
		{
			if (v == null)
			{
				v = new DrawingVisual();
				_children.Add(v);		// handles the visual tree
			}

			v.Opacity = visOpacity;
		}


		#endregion

		#region Visual Children

		/// <summary>
		/// Impliment the VisualChildrenCount property, returning the number of child visuals.
		/// </summary>
		protected override int VisualChildrenCount
		{
			get {
				return _children.Count;
			}
		}

		private VisualCollection _children;

		/// <summary>
		/// Return the child at the specified index.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		protected override Visual GetVisualChild(int index)
		{
			// WPF calls this for rendering and hit testing. The range must match
			// VisualChildrenCount.
			if (index < 0 || index >= _children.Count)
			{
				throw new ArgumentOutOfRangeException();
			}
			return _children[index];
		}

		protected void RemoveAllVisualChildren()
		{
			// make sure you know what you are doing before calling this
			_children.Clear();
		}
		#endregion

		#region on_returning
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The transform is attached before the first draw so that the position and turn apply
            // from the start.
            this.RenderTransform = transformGroup;

			DrawOp();	
        }
		#endregion
		#region Drawing

		/// <summary>
		/// Redraws only after hasDrawn becomes true, so property changes before the first render
		/// are ignored. This class only ever sets hasDrawn to false.
		/// </summary>
		protected void ReDraw()
		{
			if (hasDrawn)
				DrawOp();
		}

		private void DrawOp()
		{
			// DisplayProfileSet must be assigned before initialization, because OnInitialized
			// reaches this through DrawOp.
			if (displayProfileSet == null) throw new Exception("Internal error: null displayProfileSet");
			currentDisplayProfile = displayProfileSet.Profile(zoomLevel);

			// pass thru
			Draw();
		}
		#endregion

		#region protected members

		protected BcDisplayProfile.eZoomLevel zoomLevel;
		public BcDisplayProfile.eZoomLevel ZoomLevel
		{
			get { return zoomLevel; }
			set 
			{
				if (zoomLevel != value)
				{
					zoomLevel = value;
					ReDraw();
				}
			}
		}

		#region data the derrived clas sets
		BcDisplayProfileSet displayProfileSet;
		public BcDisplayProfileSet DisplayProfileSet
		{
			set { displayProfileSet = value; }
		}

		protected BcDisplayProfile currentDisplayProfile;
		#endregion

		#region data the app sets (and re-invokes by ReDraw e.g. zoomLevel above)
		private bool iconMode;
		public bool IconMode
		{
			get { return iconMode; } 
			set { iconMode = value; }
		}

		public int ItemZIndex
		{
			get { return itemZIndex; }
			set { itemZIndex = value; }
		}

		protected double visOpacity;

		double moveAnimationDuration = DEFAULT_ANIMATION_DURATION;
		public double MoveAnimationDuration
		{
			get { return moveAnimationDuration; }
			set { moveAnimationDuration = value; }
		}

		public bool IsRollOver
		{
			get { return isRollOver; }
			set { isRollOver = value; }
		}
		public bool IsSelected
		{
			get { return isSelected; }
			set { isSelected = value; }
		}

		public bool MovementEnabled
		{
			get { return movementEnabled; }
			set { movementEnabled = value; }
		}
		public bool MovementAndTurnEnabled
		{
			get { return movementAndTurnEnabled; }
			set { movementAndTurnEnabled = value; }
		}
		public bool SelectionEnabled
		{
			get { return selectionEnabled; }
			set { setSelectionEnabled(value); }
		}
		/// <summary>
		/// Disabling selection also clears the current selection flag.
		/// </summary>
		protected virtual void setSelectionEnabled(bool v)
		{
			selectionEnabled = v;
			if (!selectionEnabled)
				isSelected = false;
		}

		public bool IsUpsideDown
		{
			get { return !(position.A <= 90) && !(position.A > 270); }
		}
		public bool IsRotatedLeft
		{
			get { return !(position.A > 0) || !(position.A <= 180); }
		}
		#endregion

		#region Data the objects presumes are set by others
		protected GameStatusEventArgs.eGameEvent lastGameEvent = GameStatusEventArgs.eGameEvent.ActiveRoundIncreased;

		protected VisualGameItem.eItemShape itemShape;

		protected bool movementEnabled;
		protected bool movementAndTurnEnabled;
		protected bool selectionEnabled;

		protected	int itemInternalID;
		#endregion

		/// <summary>
		/// This behavior for inheriting objects
		/// </summary>
		/// <returns></returns>
		public abstract string getIDStr();

		// this class supports the following behavior, which may be invoked by outside (eg GIS) code.
		public BcPosition Position
		{
			get { return position; }
			set { position = value; updateVisualTablePosition(false); }
		}

		/// <summary>
		/// This property should be treaeted as read only
		/// </summary>
		public BcPosition VisualOriginPosition
		{
			get { return visualOriginPosition; }
		}

		public BcPosition PositionXY
		{
			set { position.X = value.X; position.Y = value.Y; }
		}
		public BcPosition PositionDelta
		{
			set { position.X += value.X; position.Y += value.Y; }
		}
		public double Angle
		{
			get { return position.A; }
			set { position.A = value; }
		}
        public void PositionChanged()
        {
            UpdateLinkedItem();
        }

        public void ForceReDraw()
        {
			ReDraw();
        }

        #region class members
		#region data the object implementor sets
		protected BcPosition position;			// Position in Cartesian units (not screen-pixel units)
		BcPosition visualOriginPosition;
		protected BcDimension dimension;			// In Cartesian units
		#endregion

		protected int itemZIndex;
		#endregion

		#region Primary target point gerting and setting, each derrived object will store it in some way
		public virtual bool CheckMouseClickIsInternal(Point startPoint)
		{
			// too complex to explain - see where each object type overrides this
			return false;
		}
		public virtual bool MouseMoveInternal(Point startPoint)
		{
			return false;
		}
		#endregion

		#region Link mechanics
		BcState linkedItem;
		#region Link Mechanics

		private void RemoveLinkedItem()
		{
			if (linkedItem != null)
			{
				linkedItem.PropertyChanged -= this.propertyChangedEventHandler;
				linkedItem = null;
			}
		}
		/// <summary>
		/// The old link is always dropped first, so this object is never subscribed to two items.
		/// item must be non-null.
		/// </summary>
		protected void SetUpLinkedItem(BcState item)
		{
			RemoveLinkedItem();
			linkedItem = item;

			linkedItem.PropertyChanged += this.propertyChangedEventHandler;
			updateFromLinkedItem();
		}
		#endregion
		public void propertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			UpdateBase(e.PropertyName, false);
		}
		#region Invocation of complex update by lower objects
		protected void UpdateBase(string propertyName, bool animate)
		{
			// surpressReflectedEvents stops changes from being echoed back into the visual while
			// it is set.
			if (linkedItem == null || surpressReflectedEvents)
				return;

			// The redraw flag is true whenever the model's selection differs from the visual's
			// selection, even if selectionEnabled blocked the copy.
			bool rd = updateFromLinkedItem();		// this should call back SetUp if necessary

			if (Update(propertyName))		// this is implemented in each child by a call to UpdatePosAngleFromLinkedModel() or UpdatePosFromLinkedModel(), or height, flashColor etc
			{
				rd = true;
			}

			if (rd)
			{
				updateVisualTablePosition(animate);
				ReDraw();
			}
		}
		/// <summary>
		/// Derived classes refresh themselves from the linked item here; return true when the item needs repositioning and redrawing
		/// </summary>
		/// <returns></returns>
		protected abstract bool Update(string propertyName);

		protected abstract bool UpdateLinkedItemPosition();

		public void UserKeyMove(MeasurmentUnits.eDirection dir, double quantity)
		{
			linkedItem.UserKeyMove(dir, quantity);
		}

		/// <summary>
		/// A null property name asks the derived Update to treat the change as a general refresh.
		/// </summary>
		public void SignalUpdate()
		{
			UpdateBase(null, false);
		}
		#endregion

		#region Mutual manipulation of internal state
		/// <summary>
		/// UI code sees this for the user to inticate they wish the selection state to change
		/// it will not go ahead unless client accepts it (eg the last object cannot be unselected
		/// NOTE: if multiselect is enabled, this will go around the whole object list sorting out the selection priority
		/// </summary>
		public void UserSelection()
		{
			// Selection goes through the game, and the model decides the outcome. The visual's
			// IsSelected changes only when PropertyChanged reports back.
			if (IsSelected == true) 
				return;

            if (SelectionEnabled && linkedItem != null && linkedItem.Game != null)
			{
				linkedItem.Game.SelectGameItem(linkedItem);
			}
		}

		// THE XAML binding ideas where we refelected properties back to the model are removed
		// To set a bunch of stuff change it here
		public virtual void EndOfMove()
		{
			if (linkedItem != null)
			{
				linkedItem.EndOfMove();
			}
		}
		#endregion
		/// <summary>
		/// Just fetchs the position of the unit and places it here for displayin
		/// We might be able to assume a live updtae of position and only use dimension here
		/// </summary>
		public void UpdateLinkedItem()
		{
			UpdateLinkedItemPosition();
		}

		// return true if the linke tiem has a differnt selected state from the graphic
		// its in the absract base cause i figure every trype has got to do it
		private bool updateFromLinkedItem()
		{
			// Returns true when the two selection states differ, which triggers a reposition and
			// redraw in UpdateBase.
			bool r = false;
			if (linkedItem != null && IsSelected != linkedItem.IsSelected)
			{	
				r = true;
				if (selectionEnabled)
					IsSelected = linkedItem.IsSelected;
			}
			return r;
		}

		/// <summary>
		/// Add friendly generic position to the Visual position
		/// This routine handles the case where the position vs the drawing origin is different
		/// </summary>
		protected void updateVisualTablePosition(bool animate)
		{
			// setup values to use in animation or set...
            if (IconMode == true)
            {
                visualOriginPosition.X = position.X;
                visualOriginPosition.Y = position.Y;
            }
            else
            {
                visualOriginPosition.X = position.X - dimension.CX;
                visualOriginPosition.Y = position.Y - dimension.CY;
            }

			// A zero or negative duration always forces an immediate placement.
			if (moveAnimationDuration <= 0)
				animate = false;


			if (!animate)
			{
				// stop an animation if one is in progress
				translateTransform.BeginAnimation(TranslateTransform.XProperty, null);
				translateTransform.BeginAnimation(TranslateTransform.YProperty, null);
				rotateTransform.BeginAnimation(RotateTransform.AngleProperty, null);

				// move without animated efect
				translateTransform.X = VisualOriginPosition.X;		// position.X - dimension.CX;
				translateTransform.Y = VisualOriginPosition.Y;		// position.Y - dimension.CY;
				rotateTransform.Angle = position.A;
				rotateTransform.CenterX = dimension.CX;
				rotateTransform.CenterY = dimension.CY;
			}
			else
			{
				// try a fancy animation
				ChangePositionAnimate();
			}

			// also set the zindex now
			Panel.SetZIndex(this, itemZIndex);
		}

		protected DoubleAnimation MakeMoveAnimation(double value)
		{
			DoubleAnimation d = new DoubleAnimation();
			// HoldEnd keeps the final value after the timeline ends, so the item stays where the
			// animation left it.
			d.FillBehavior = FillBehavior.HoldEnd;
			d.To = value;
			return d;
		}
		protected DoubleAnimation MakeRotateAnimation(double from, double to)
		{
			DoubleAnimation d = new DoubleAnimation();
			d.FillBehavior = FillBehavior.HoldEnd;
			d.To = to; 
			d.From = calcStartFromAngle(from, to);
			return d;
		}

		/// <summary>
		/// Subrotuine to setup DoubleAnimation.From
		/// </summary>
		protected double calcStartFromAngle(double from, double to)
		{
			// this little snipette figures out how to best animate a rotation
			// allowing over 180 degree rotataion
			if (from < to)	// 180 < 350
			{
				if (to - from > 180)
					return from + 360;
			}
			else			// 350 > 180
			{
				if (from - to > 180)
					return from - 360;
			}

			return from;
        }

		/// <summary>
		/// Calc the rotationg to point u at the next destination 
		/// this will not update the linked object
		/// </summary>
		/// <param name="angle">receives the direction in degrees</param>
		///<returns>false if no move needed</returns>

		protected bool calcAngleBetweenTwoPoints(double fromX, double fromY, double toX, double toY, ref double angle)
		{
			double dx = toX - fromX;
			double dy = toY - fromY;

			// A zero-length move leaves angle untouched and returns false.
			if (dx == 0 && dy == 0)
				return false;

			// Screen y grows downward. Adding 90 degrees makes 0 point up and 90 point right. For
			// example, dx = 1, dy = 0 gives 90, and dx = 0, dy = -1 gives 0.
			angle = Math.Atan2(dy, dx);
			if (angle < 0) 
				angle += BcUtil.PI_MUL_2;

			angle += BcUtil.PI_DIV_2;	// its relative to the top, not x

			if (angle >= BcUtil.PI_MUL_2) 
				angle -= BcUtil.PI_MUL_2;


			angle *= BcUtil.RAD_TO_DEG;

			return true;
		}

		string transName;		// set this via makeInternalName to make it unique
		string rotName;		
		/// <summary>
		/// With the default of 500 ms, 20% is 100 ms and 78% is 390 ms.
		/// </summary>
		private double TimePercentToMilliseconds(double perc)
		{
			return moveAnimationDuration * (perc / 100.0);
		}
		/// <summary>
		/// Aniamte a unit around the screen toward the new position and angle
		/// </summary>
		// a animated Storyboard with named objects
		// Note - base class has the storyboard because we need to reflect the final updated visual at the end
		protected void ChangePositionAnimate()
		{
			// Names are registered only once per instance. Storyboard.Begin(this) resolves the
			// target names in this element's name scope.
			if (transName == null)
			{
				transName = makeInternalName("translateTransform");
				rotName = makeInternalName("rotateTransform");
				RegisterName(transName, translateTransform);
				RegisterName(rotName, rotateTransform);
			}

			{
				// for a turning object
				rotateTransform.CenterX = dimension.CX;
				rotateTransform.CenterY = dimension.CY;
			}

			DoubleAnimation rotateAnimation1 = null;
			double turnAngle = rotateTransform.Angle;
            // The item first turns to face its direction of travel, taken from the current
            // on-screen translate to the new origin.
            bool nonZero = calcAngleBetweenTwoPoints(translateTransform.X, translateTransform.Y, VisualOriginPosition.X, VisualOriginPosition.Y, ref turnAngle);

			// this code orients a ggiven movement if we're are moving foward or backward
			if (nonZero && lastGameEvent == GameStatusEventArgs.eGameEvent.ActiveRoundDecreased)
			{
				turnAngle += 180;
				if (turnAngle >= 360) turnAngle -= 360;
			}

			// The facing turn is only added when the heading actually changes.
			if (turnAngle != rotateTransform.Angle)
			{
				rotateAnimation1 = MakeRotateAnimation(rotateTransform.Angle, turnAngle);
				rotateAnimation1.Duration = new Duration(TimeSpan.FromMilliseconds(TimePercentToMilliseconds(20)));
				rotateAnimation1.BeginTime = TimeSpan.FromMilliseconds(0);
				Storyboard.SetTargetName(rotateAnimation1, rotName);
				Storyboard.SetTargetProperty(rotateAnimation1, new PropertyPath(RotateTransform.AngleProperty));
			}

			// second rotataion performed at the same time
			DoubleAnimation rotateAnimation2 = MakeRotateAnimation(turnAngle, position.A);
			rotateAnimation2.Duration = new Duration(TimeSpan.FromMilliseconds(TimePercentToMilliseconds(20)));
			// When there is a move, the final turn to position.A runs near the end of the travel,
			// from 78% to 98% of the duration. With no move, it starts immediately.
			if (nonZero)
				rotateAnimation2.BeginTime = TimeSpan.FromMilliseconds(TimePercentToMilliseconds(78));
			Storyboard.SetTargetName(rotateAnimation2, rotName);
			Storyboard.SetTargetProperty(rotateAnimation2, new PropertyPath(RotateTransform.AngleProperty));
			
			DoubleAnimation moveXAnimation = MakeMoveAnimation(VisualOriginPosition.X);
			moveXAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(TimePercentToMilliseconds(100)));
			Storyboard.SetTargetName(moveXAnimation, transName);
			Storyboard.SetTargetProperty(moveXAnimation, new PropertyPath(TranslateTransform.XProperty));
			DoubleAnimation moveYAnimation = MakeMoveAnimation(VisualOriginPosition.Y);
			moveYAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(TimePercentToMilliseconds(100)));
			Storyboard.SetTargetName(moveYAnimation, transName);
			Storyboard.SetTargetProperty(moveYAnimation, new PropertyPath(TranslateTransform.YProperty));
			Storyboard st = new Storyboard();
			if (rotateAnimation1 != null)
				st.Children.Add(rotateAnimation1);

			st.Children.Add(moveXAnimation);
			st.Children.Add(moveYAnimation);
			st.Children.Add(rotateAnimation2);
			st.Begin(this);
		}
		/// <summary>
		/// LEFT for educational purposes
		/// Does not update the linked object
		/// </summary>
        protected void ChangePositionAnimateNoStory()
        {
            // This variant uses fixed milliseconds instead of moveAnimationDuration and does not
            // use a storyboard.
            DoubleAnimation rotateAnimation1 = null;

			{
				// for a turning object
				rotateTransform.CenterX = dimension.CX;
				rotateTransform.CenterY = dimension.CY;
			}

            double turnAngle = rotateTransform.Angle;
            bool nonZero = calcAngleBetweenTwoPoints(translateTransform.X, translateTransform.Y, VisualOriginPosition.X, VisualOriginPosition.Y, ref turnAngle);

			if (nonZero && lastGameEvent == GameStatusEventArgs.eGameEvent.ActiveRoundDecreased)
			{
				turnAngle += 180;
				if (turnAngle >= 360) turnAngle -= 360;
			}

            if (turnAngle != rotateTransform.Angle)
			{
				rotateAnimation1 = MakeRotateAnimation(rotateTransform.Angle, turnAngle);
				rotateAnimation1.Duration = new Duration(TimeSpan.FromMilliseconds(200));
				rotateAnimation1.BeginTime = TimeSpan.FromMilliseconds(0);
			}

			DoubleAnimation rotateAnimation2 = MakeRotateAnimation(turnAngle, position.A);
			rotateAnimation2.Duration = new Duration(TimeSpan.FromMilliseconds(200));
			rotateAnimation2.BeginTime = TimeSpan.FromMilliseconds(780);
			DoubleAnimation moveXAnimation = MakeMoveAnimation(VisualOriginPosition.X);
			DoubleAnimation moveYAnimation = MakeMoveAnimation(VisualOriginPosition.Y);

			if (rotateAnimation1 != null)
				rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation1);

			// note this kills off the animations on the object before completion. .. will cause a visual pop presumably at the end
			// as the anitmations have opposite "from" to the setvalue below i think
			translateTransform.BeginAnimation(TranslateTransform.XProperty, moveXAnimation);
			translateTransform.BeginAnimation(TranslateTransform.YProperty, moveYAnimation);
			rotateTransform.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation2);

		}
		#endregion


		#region Drawing
		/// <summary>
		/// Derived classes render their visuals here
		/// </summary>
        protected abstract void Draw();

		protected PathFigure PathStart(Point p)
		{
			PathFigure pathFigure = new PathFigure();
			pathFigure.StartPoint = p;
			return pathFigure;
		}
		protected void PathAddLine(PathFigure pathFigure, Point p)
		{
			LineSegment lineSegment = new LineSegment();
			lineSegment.Point = p;
			pathFigure.Segments.Add(lineSegment);
		}
		protected void PathAddArc(PathFigure pathFigure, Point p, double radiusX, double radiusY)
		{
			ArcSegment arcSegment = new ArcSegment(p, new Size(radiusX, radiusY), 0, false, SweepDirection.Clockwise, true);
			pathFigure.Segments.Add(arcSegment);
		}

		protected void PathAddQuadBez(PathFigure pathFigure, Point cp, Point p)
		{
			QuadraticBezierSegment bezierSegment = new QuadraticBezierSegment(cp, p, true);
			pathFigure.Segments.Add(bezierSegment);
		}

		protected Geometry MakeGeometry(PathFigure pathFigure)
		{
			PathGeometry pg = new PathGeometry();
			pg.Figures.Add(pathFigure);
			return pg;
		}
		protected void AddLine(PathSegmentCollection psc, Point p)
		{
			LineSegment ls = new LineSegment();
			ls.Point = p;
			psc.Add(ls);
		}

		protected PathGeometry MakeGeometry(List<Point> points, bool wrapAround)
		{
			// Fewer than two points returns null, so callers must check the result.
			if (points.Count < 2) return null; // not enough points to make a Geometry

			PathFigureCollection pfc = new PathFigureCollection();			//points
			PathSegmentCollection psc = new PathSegmentCollection();

			PathFigure p1 = new PathFigure();
			p1.StartPoint = points[0];
			p1.Segments = psc;
			pfc.Add(p1);

			// defining points after the first, describ a path back to here
			int i;
			for (i = 1; i < points.Count; i++)
			{
				AddLine(psc, points[i]);
			}

			// The figure is closed by an explicit segment back to the first point.
			AddLine(psc, points[0]);   // enclose it back to the zero post
			// wrapAround repeats the first edge so that the final corner is joined as well.
			if (wrapAround)
				AddLine(psc, points[1]);	// this last and the next line overlap, but it completes it going backwards

			PathGeometry g = new PathGeometry();
			g.Figures = pfc;
			return g;
		}

		#endregion
		#region User interaction - prebehaviour already handled in MainWindow
		// the window.mouseleftbuttondown goes to all the controls in the program

		protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
		{
			// The rollover flag is set unconditionally on enter. On leave, a redraw happens only
			// if the flag was set.
			isRollOver = true;
            ReDraw();
            base.OnMouseEnter(e);
        }
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (isRollOver)
            {
                isRollOver = false;
                ReDraw();
            }
            base.OnMouseLeave(e);
        }
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
        }
		#endregion
		#endregion
        #region class data
        protected bool hasDrawn;

        private bool isRollOver;
        private bool isSelected;
        private DropShadowBitmapEffect shadowEffect;
        private TranslateTransform translateTransform;
        private RotateTransform rotateTransform;
        #endregion

        protected enum eItemShape
		{
			Rectangle,
			Ellipse,
			Rounded_Rectangle
		}

		private TransformGroup transformGroup;
		private bool surpressReflectedEvents;
	}
}
