/*
 * Routed event arguments that carry pointer and view status to handlers of the matching delegate:
 * zoom, table position, measurement unit and the item under or near the mouse. Both constructors
 * set the same defaults; the second also passes the routed event to the base class.
 */
using System.Linq;
using System.Windows;
namespace lanbevo
{
    public delegate void RoutedMouseStatusEventHandler(object sender, MouseStatusEventArgs e);

    public class MouseStatusEventArgs: RoutedEventArgs
    {
        public enum eItemType
        {
            None,
            MouseOver,
            Selected,
            Moving
        };

        public double Zoom;
        public double Alt;
        public bool HasMouse;
        public string ItemName;
        public int ZIndex;
        public lanbevo.BcDisplayProfile.eZoomLevel ZoomLevel;
        public eItemType ItemType;
        public double DistanceFrom; // distance from selected item

        /// <summary>
        /// Exposed through TablePosition; starts at (0,0).
        /// </summary>
        private Point position;
        public MeasurmentUnits.eMeasurmentUnits unit;

        public Point TablePosition { get { return position; } set { position = value; } }
        public MouseStatusEventArgs()
        {
            Zoom = 1.0;
            Alt = 1.0;
            ZIndex = 0;
            this.HasMouse = false;
            this.position = new Point(0,0);
            unit = MeasurmentUnits.eMeasurmentUnits.inches;
            ItemName = null;
            ItemType = eItemType.None;
            DistanceFrom = 0.0;
            ZoomLevel = lanbevo.BcDisplayProfile.eZoomLevel.VeryFar;

        }
        /// <summary>
        /// Defaults match the parameterless constructor: zoom 1.0, no item, inches and the VeryFar
        /// zoom level.
        /// </summary>
        public MouseStatusEventArgs(RoutedEvent r):base(r)
        {
            Zoom = 1.0;
            Alt = 1.0;
            ZIndex = 0;
            this.HasMouse = false;
            this.position = new Point(0, 0);
        ZoomLevel = lanbevo.BcDisplayProfile.eZoomLevel.VeryFar;
            unit = MeasurmentUnits.eMeasurmentUnits.inches;
            ItemName = null;
            ItemType = eItemType.None;
            DistanceFrom = 0.0;
       }

    }
}
