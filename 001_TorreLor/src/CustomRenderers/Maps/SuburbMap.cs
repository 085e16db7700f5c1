/*
 * A map that holds suburb circles and property pins and reports changes through public Action
 * fields. Each callback is called with ?. so an unassigned one is skipped. Replacing
 * CurrentSuburbCircle or PreviousSuburbCircles through their setters fires the matching callback.
 * While EditingSuburb is set, the map's own PropertyChanged handler keeps ZoomLevel and the
 * current circle in step with the visible region.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using TorreLor.Extensions;
using TorreLor.Model;
using Xamarin.Forms;
using Xamarin.Forms.Maps;


namespace TorreLor.CustomRenderers.Maps
{
    public partial class SuburbMap : Map
    {

        /// <summary>
        /// Defaults to a zero Distance. job writes it while a suburb is being edited, and every
        /// write that changes it raises PropertyChanged and runs job again.
        /// </summary>
        public static readonly BindableProperty ZoomLevelProperty = BindableProperty.Create("ZoomLevel", typeof(Distance), typeof(SuburbMap),new Distance());
        public Distance ZoomLevel
        {
            get { return (Distance) GetValue(ZoomLevelProperty); }
            set { SetValue(ZoomLevelProperty, value);  }
        }
        SuburbCircle currentSuburbCircle;
        /// <summary>
        /// The callback fires on every assignment, even with the same circle. Changing the circle's
        /// fields does not fire it, which is why job invokes it explicitly.
        /// </summary>
        public SuburbCircle  CurrentSuburbCircle
        {
            get { return currentSuburbCircle ; }
            set
            {
                currentSuburbCircle = value;
                OnCurrentSuburbCircleChanged?.Invoke();
            }
            
        }
        
        List<SuburbCircle> previousSuburbCircles = new List<SuburbCircle>();

       
        public List<PropertyPin> PropertyPins { get; set; } = new List<PropertyPin>();

        /// <summary>
        /// Only replacing the whole list fires OnSurburbCirclesChanged; adding to or removing from
        /// the existing list does not.
        /// </summary>
        public List<SuburbCircle> PreviousSuburbCircles
        {
            get { return previousSuburbCircles; }
            set { previousSuburbCircles = value;
                OnSurburbCirclesChanged?.Invoke();
            
           }
        
        }
        public Action OnSurburbCirclesChanged;

        public Action OnCurrentSuburbCircleChanged;

   
        public   PropertyModel SelectedProperty { get; set; }
     
        public Action<PropertyModel> OnPropertySelectedFromCarousel;

        public Action OnCurrentCircleSizeChange;

        public Action OnNewPropertySearch;

        public Action OnRadioChanged;

        public Action OnNativeMapLoaded;

        public Action<PropertyModel> OnPropertySelectedFromMap;

        /// <summary>
        /// Pin image names by status: plain or selected, each with a liked (heart) variant. The
        /// constructor fills only the New, Other and Updated keys.
        /// </summary>
        public Dictionary<PropertyStatus, string> propertyPinImages = null;
        public Dictionary<PropertyStatus, string> propertyPinSelectedImages = null;

        public Dictionary<PropertyStatus, string> propertyLikedPinImages = null;
        public Dictionary<PropertyStatus, string> propertyLikedPinSelectedImages = null;
        /// <summary>
        /// When false, job returns at once, so the map's region changes never touch the circle.
        /// </summary>
        public bool EditingSuburb;

        public SuburbMap() : base(
            MapSpan.FromCenterAndRadius(
                new Position(-27.0, 133.0), Distance.FromKilometers (2000)))
        {
            propertyPinImages = new Dictionary<PropertyStatus, string>();
            propertyPinSelectedImages = new Dictionary<PropertyStatus, string>();
            propertyPinTextColours = new Dictionary<PropertyStatus, Color>();
            propertyPinSelectedImages[PropertyStatus.New] = "pin_teal.png";
            propertyPinSelectedImages[PropertyStatus.Other] = "pin_blue.png";
            propertyPinSelectedImages[PropertyStatus.Updated] = "pin_orange.png";
            propertyPinImages[PropertyStatus.New] = "pin_white_teal.png";
            propertyPinImages[PropertyStatus.Other] = "pin_white_blue.png";
            propertyPinImages[PropertyStatus.Updated] = "pin_white_orange.png";

            propertyPinTextColours[PropertyStatus.New] = Colors.Teal;
            propertyPinTextColours[PropertyStatus.Other] = Colors.LightBlue;
            propertyPinTextColours[PropertyStatus.Updated] = Colors.DarkOrange;

            propertyLikedPinImages = new Dictionary<PropertyStatus, string>();
            propertyLikedPinSelectedImages = new Dictionary<PropertyStatus, string>();
            propertyLikedPinSelectedImages[PropertyStatus.New] = "pin_teal_heart.png";
            propertyLikedPinSelectedImages[PropertyStatus.Other] = "pin_blue_heart.png";
            propertyLikedPinSelectedImages[PropertyStatus.Updated] = "pin_orange_heart.png";
            propertyLikedPinImages[PropertyStatus.New] = "pin_white_teal_heart.png";
            propertyLikedPinImages[PropertyStatus.Other] = "pin_white_blue_heart.png";
            propertyLikedPinImages[PropertyStatus.Updated] = "pin_white_orange_heart.png";

            // Subscribes to this map's own property changes, so every bindable property change,
            // including job's ZoomLevel writes, reaches job.
            this.PropertyChanged += job;

        }

        /// <summary>
        /// Each suburb becomes a circle with a maroon fill at 15% alpha and a 50% alpha stroke. The
        /// list is assigned once through the property, so the callback fires once, even for an
        /// empty input; a null list throws in the foreach.
        /// </summary>
        public void SetSuburbs(List<SuburbModel> suburbs)
        {

            Color FillColor = Model.Colors.Maroon.MultiplyAlpha(0.15);
            Color StrokeColor = Model.Colors.Maroon.MultiplyAlpha(0.5);


            List<SuburbCircle> sub = new List<SuburbCircle>();
            foreach (SuburbModel suburb in suburbs)
            {
                SuburbCircle sc = new SuburbCircle(new Position(suburb.Latitude, suburb.Longitude), suburb.Radius, FillColor, StrokeColor);
                sub.Add(sc);
            }
           

            PreviousSuburbCircles = sub;
            
        }

        /// <summary>
        /// The nested initializer sets fields on the Pin that PropertyPin already holds. Adding it
        /// to both PropertyPins and the map's Pins keeps each model paired with the pin shown.
        /// </summary>
        public void AddPropertyPin(PropertyModel property)
        {
            PropertyPin pin = new PropertyPin(property)
            {
                Pin =
                {
                    Type = PinType.Place,
                    Label = property.Address,
                    Position = new Xamarin.Forms.Maps.Position(property.Latitude, property.Longitude)
                }
            };

            this.PropertyPins.Add(pin);
            this.Pins.Add(pin.Pin);
          
        }

        public void NudgeMap ()
        {
            if (this.VisibleRegion == null)
                return;

            // Moves to the region that is already visible, re-issuing the current span without
            // changing it.
            this.MoveToRegion(this.VisibleRegion);
        }

        /// <summary>
        /// Clamps the visible radius into a ZoomLevel between 700 and 50200 metres. It sets the
        /// current circle's radius to ZoomLevel minus 200 and centres the circle on the visible
        /// region.
        /// </summary>
        void job(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                if (!EditingSuburb)
                    return;
                SuburbMap SMap = sender as SuburbMap;

                if (SMap.VisibleRegion != null)
                {
                    // Below 700 m, ZoomLevel is fixed at 700, so the circle radius becomes
                    // round(700 - 200) = 500.
                    if (SMap.VisibleRegion?.Radius.Meters < 700)
                    {
                        ZoomLevel = new Xamarin.Forms.Maps.Distance(700);
                        CurrentSuburbCircle.Radius = Math.Round(ZoomLevel.Meters - 200);
                        CurrentSuburbCircle.CenterLatitude = this.VisibleRegion.Center.Latitude;
                        CurrentSuburbCircle.CenterLongitude = this.VisibleRegion.Center.Longitude;

                        // These are invoked by hand because the circle was changed in place rather
                        // than reassigned.
                        OnCurrentSuburbCircleChanged?.Invoke();
                        OnRadioChanged?.Invoke();
                    }
                    else if (SMap.VisibleRegion?.Radius.Meters < 50100 && SMap.VisibleRegion?.Radius.Meters >= 700)
                    {

                        // ZoomLevel follows the visible radius: 3456.7 m gives a circle radius of
                        // round(3256.7) = 3257.
                        ZoomLevel = SMap.VisibleRegion.Radius;
                        CurrentSuburbCircle.Radius = Math.Round(ZoomLevel.Meters - 200);
                        CurrentSuburbCircle.CenterLatitude = this.VisibleRegion.Center.Latitude;
                        CurrentSuburbCircle.CenterLongitude = this.VisibleRegion.Center.Longitude;

                        OnCurrentSuburbCircleChanged?.Invoke();
                        OnRadioChanged?.Invoke();
                    }
                    else if (SMap.VisibleRegion?.Radius.Meters >= 50100 && CurrentSuburbCircle?.Radius < 50000)
                    {
                        // This branch runs only while the circle radius is below 50000. It sets
                        // the radius to round(50200 - 200) = 50000, so zooming out further leaves
                        // the circle as it is. A null CurrentSuburbCircle makes the condition
                        // false.
                        ZoomLevel = new Xamarin.Forms.Maps.Distance(50200);
                        CurrentSuburbCircle.Radius = Math.Round(ZoomLevel.Meters - 200);
                        CurrentSuburbCircle.CenterLatitude = this.VisibleRegion.Center.Latitude;
                        CurrentSuburbCircle.CenterLongitude = this.VisibleRegion.Center.Longitude;

                        OnCurrentSuburbCircleChanged?.Invoke();
                        OnRadioChanged?.Invoke();
                    }

                }

            }
            catch (Exception ex)
            {
                // A null CurrentSuburbCircle in the first two branches throws here. The error is
                // logged and not rethrown, so it never leaves the event handler.
                Logger.LogError(nameof(SuburbMap), nameof(PropertyChanged), ex);
            }


        }

    }
}
