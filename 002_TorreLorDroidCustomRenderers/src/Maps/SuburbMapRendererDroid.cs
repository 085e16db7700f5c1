/*
 * Draws a Xamarin.Forms SuburbMap on Android's GoogleMap as a current suburb circle, circles from
 * earlier searches, and property markers whose icons carry a price label. Setup waits for the
 * native map requested through GetMapAsync. OnMapReady(GoogleMap) stores the map and calls the
 * parameterless OnMapReady, which hooks callbacks on the Forms map, fills four status-to-drawable
 * tables and sets redrawMapLayers. While that flag is set, a VisibleRegion change runs
 * PopulateMap, which adds only items whose IsDrawing flag is still false and then clears the flag;
 * OnNewPropertySearch empties the map and sets it again. Carousel selections swap marker icons
 * between plain and selected variants, and showing a marker's info window reports its property
 * back through OnPropertySelectedFromMap.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using TorreLor.CustomRenderers.Maps;
using TorreLor.Droid.CustomRenderers.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using System.ComponentModel;
using TorreLor.Model;
using System.Threading;
using Android.Views;
using Plugin.CurrentActivity;
using Android.Graphics.Drawables;
using Android.Runtime;

namespace TorreLor.Droid.CustomRenderers.Maps
{
	public class SuburbMapRendererDroid : MapRenderer, GoogleMap.IInfoWindowAdapter
	{
		/// <summary>
		/// Set by OnMapReady and OnNewPropertySearch and cleared by PopulateMap after a full pass;
		/// while it is false, VisibleRegion changes draw nothing.
		/// </summary>
		bool redrawMapLayers;
		/// <summary>
		/// Guards the parameterless OnMapReady so its subscriptions and image tables are set up at
		/// most once per renderer.
		/// </summary>
		bool mapReady;
		SuburbMap formsMap;
		GoogleMap googleMap;
		/// <summary>
		/// Native circle for the Forms map's CurrentSuburbCircle; DrawSuburbCircle updates it in
		/// place, and null means the next draw adds a new circle.
		/// </summary>
		Circle currentSuburbCircle;
		/// <summary>
		/// Drawable ids per status for unselected, unliked pins, filled in OnMapReady; a status
		/// missing from these tables makes the dictionary indexer throw, and the surrounding catch
		/// logs it.
		/// </summary>
		Dictionary<PropertyStatus, int> propertyPinImages;
		Dictionary<PropertyStatus, int> propertyPinSelectedImages;
		Dictionary<PropertyStatus, int> propertyLikedPinImages;
		Dictionary<PropertyStatus, int> propertyLikedPinSelectedImages;
		/// <summary>
		/// Pin whose marker currently shows a selected icon; OnPropertySelected puts its plain icon
		/// back before highlighting another pin.
		/// </summary>
		PropertyPin currentlySelectedPropertyPin;
		/// <summary>
		/// Markers added by PopulateMap, kept so OnNewPropertySearch can remove them.
		/// </summary>
		List<Marker> propertyMarkers = new List<Marker>();
		/// <summary>
		/// Native circles for PreviousSuburbCircles, rebuilt by OnSuburbCirclesChanged and removed
		/// on a new search.
		/// </summary>
		List<Circle> mapSuburbCircles = new List<Circle>();

		public SuburbMapRendererDroid(Context context) : base(context)
		{
		}

		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
		{
			try
			{
				base.OnElementChanged(e);

				// formsMap still refers to the previous element here, because it is reassigned
				// only in the NewElement branch below.
				if (e.OldElement != null)
				{
					formsMap.OnSurburbCirclesChanged -= OnSuburbCirclesChanged;
					formsMap.OnCurrentSuburbCircleChanged -= OnCurrentSuburbCircleChanged;
					formsMap.OnPropertySelectedFromCarousel -= OnPropertySelected;

					if (googleMap != null)
					{
						googleMap.InfoWindowClick -= OnInfoWindowClick;
					}
				}

				if (e.NewElement != null)
				{
					formsMap = (SuburbMap)e.NewElement;
					// The circle callbacks are assigned with = rather than +=, so any handler
					// already stored on the new element is replaced.
					formsMap.OnSurburbCirclesChanged = new System.Action(OnSuburbCirclesChanged);
					formsMap.OnCurrentSuburbCircleChanged = new System.Action(OnCurrentSuburbCircleChanged);

					// On first attachment googleMap is still null, and the info-window click is
					// then hooked through NativeMap in the parameterless OnMapReady.
					if (googleMap != null)
					{
						googleMap.InfoWindowClick += OnInfoWindowClick;
					}

					// The map arrives asynchronously in this renderer's OnMapReady override, and
					// no drawing happens before then.
					Control.GetMapAsync(this);
				}
            }
            catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// Pins are added once per search rather than on every camera move, because drawing needs
		/// both a VisibleRegion change and a set redrawMapLayers flag.
		/// </summary>
		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				base.OnElementPropertyChanged(sender, e);

				if (!redrawMapLayers)
				{
					return;
				}

				if (e.PropertyName.Equals("VisibleRegion"))
				{
					PopulateMap();
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// Turns off tilt, rotation and the map toolbar before storing the map, then continues
		/// setup in the parameterless overload.
		/// </summary>
		protected override void OnMapReady(GoogleMap map)
		{
			base.OnMapReady(map);

			try
			{
				map.UiSettings.TiltGesturesEnabled = false;
				map.UiSettings.RotateGesturesEnabled = false;
				map.UiSettings.MapToolbarEnabled = false;

				googleMap = map;

				OnMapReady();
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// Gives ordinary Forms pins one generic icon; property pins get price-labelled icons in
		/// PopulateMap instead.
		/// </summary>
		protected override MarkerOptions CreateMarker(Xamarin.Forms.Maps.Pin pin)
		{
			MarkerOptions marker = new MarkerOptions();
			marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
			marker.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.mappin));
			return marker;
		}

		/// <summary>
		/// Returns early until googleMap is set. Otherwise it draws the current circle, then each
		/// earlier circle and property pin not yet flagged IsDrawing, and sets the flag so later
		/// calls skip them.
		/// </summary>
		void PopulateMap()
		{
			try
			{
				if (googleMap == null)
				{
					return;
				}

				SuburbCircle circle = formsMap?.CurrentSuburbCircle;
				if (circle != null)
				{
					DrawSuburbCircle(circle);
				}

				List<SuburbCircle> previousSuburbCircles = formsMap?.PreviousSuburbCircles;
				if (previousSuburbCircles != null)
				{
					if (mapSuburbCircles != null)
					{
						mapSuburbCircles.Clear();
					}

					// Circles already flagged IsDrawing are skipped, so only circles that are new
					// since the last pass get a native circle.
					foreach (SuburbCircle searchSuburbCircle in formsMap.PreviousSuburbCircles)
					{
						if (!searchSuburbCircle.IsDrawing)
						{
							CircleOptions circleOptions = new CircleOptions();
							circleOptions.InvokeCenter(new LatLng(searchSuburbCircle.Position.Latitude, searchSuburbCircle.Position.Longitude));
							circleOptions.InvokeRadius(searchSuburbCircle.Radius);
							circleOptions.InvokeFillColor((int)searchSuburbCircle.FillColor.ToAndroid());
							circleOptions.InvokeStrokeColor((int)searchSuburbCircle.BorderColor.ToAndroid());
							circleOptions.InvokeStrokeWidth(2f);

							Circle drawingCircle = googleMap.AddCircle(circleOptions);
							mapSuburbCircles.Add(drawingCircle);
							searchSuburbCircle.IsDrawing = true;
						}
					}
				}

				//property pins
				foreach (PropertyPin propertyPin in formsMap.PropertyPins)
				{
					if (!propertyPin.IsDrawing)
					{
						propertyPin.IsDrawing = true;

						MarkerOptions marker = new MarkerOptions();
						marker.SetPosition(new LatLng(propertyPin.Pin.Position.Latitude,
													  propertyPin.Pin.Position.Longitude));
						marker.SetSnippet(propertyPin.Pin.Address);
						string displayPrice = GetPropertyDisplayPrice(propertyPin.Property);

						// A selected pin uses a selected drawable with white text, and any other
						// pin uses the Forms map's text colour for its status; liked state picks
						// the liked variant in both cases. For example, a liked ForSale pin that
						// is not selected gets mapMarkerSaleUnselectedLikedBg.
						if (formsMap.SelectedProperty != null &&
					   formsMap.SelectedProperty == propertyPin.Property)
						{
							if (propertyPin.Property.LikeState == LikeState.Liked)
							{
								//liked and selected
								marker.SetIcon(GetCustomBitmapDescriptor(propertyLikedPinSelectedImages[propertyPin.Property.Status], displayPrice, Color.White));
							}
							else
							{
								//selected
								marker.SetIcon(GetCustomBitmapDescriptor(propertyPinSelectedImages[propertyPin.Property.Status], displayPrice, Color.White));
							}
						}
						else
						{
							if (propertyPin.Property.LikeState == LikeState.Liked)
							{
								//liked
								marker.SetIcon(GetCustomBitmapDescriptor(propertyLikedPinImages[propertyPin.Property.Status], displayPrice, formsMap.propertyPinTextColours[propertyPin.Property.Status].ToAndroid()));
							}
							else
							{
								//default
								marker.SetIcon(GetCustomBitmapDescriptor(propertyPinImages[propertyPin.Property.Status], displayPrice, formsMap.propertyPinTextColours[propertyPin.Property.Status].ToAndroid()));
							}
						}

						Marker propertyMarker = googleMap.AddMarker(marker);
						propertyMarkers.Add(propertyMarker);

						// Storing the marker on the pin lets OnPropertySelected change this
						// marker's icon later.
						propertyPin.PinReference = propertyMarker;
					}
				}

				// Reached only when the whole pass finishes; after an exception the flag stays
				// set, so the next VisibleRegion change runs the pass again.
				redrawMapLayers = false;
            }
            catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		void OnMapReady()
		{
			try
			{
				if (mapReady)
				{
					return;
				}

				redrawMapLayers = true;

				NativeMap.InfoWindowClick += OnInfoWindowClick;
				NativeMap.SetInfoWindowAdapter(this);

				formsMap.OnPropertySelectedFromCarousel += OnPropertySelected;

				// Raised only after the renderer's own callbacks are attached, so the Forms side
				// can rely on them when it reacts.
				formsMap.OnNativeMapLoaded?.Invoke();

				formsMap.OnNewPropertySearch = OnNewPropertySearch;

				propertyPinImages = new Dictionary<PropertyStatus, int>();
				propertyPinSelectedImages = new Dictionary<PropertyStatus, int>();

				propertyLikedPinImages = new Dictionary<PropertyStatus, int>();
				propertyLikedPinSelectedImages = new Dictionary<PropertyStatus, int>();

				propertyPinImages[PropertyStatus.ForLease] = Resource.Drawable.mappinleaseunselected;
				propertyPinImages[PropertyStatus.Rented] = Resource.Drawable.mapMarkerRentedBg;
				propertyPinImages[PropertyStatus.ForSale] = Resource.Drawable.mapMarkerSaleBg;

				propertyPinSelectedImages[PropertyStatus.ForLease] = Resource.Drawable.mappinleaseselected;
				propertyPinSelectedImages[PropertyStatus.Rented] = Resource.Drawable.mapMarkerSelectedRentedBg;
				propertyPinSelectedImages[PropertyStatus.ForSale] = Resource.Drawable.mapMarkerSelectedSaleBg;

				propertyLikedPinImages[PropertyStatus.ForLease] = Resource.Drawable.mappinleaseunselectedliked;
				propertyLikedPinImages[PropertyStatus.Rented] = Resource.Drawable.mapMarkerRentedUnselectedLikedBg;
				propertyLikedPinImages[PropertyStatus.ForSale] = Resource.Drawable.mapMarkerSaleUnselectedLikedBg;

				propertyLikedPinSelectedImages[PropertyStatus.ForLease] = Resource.Drawable.mappinleaseselectedliked;
				propertyLikedPinSelectedImages[PropertyStatus.Rented] = Resource.Drawable.mapMarkerRentedSelectedLikedBg;
				propertyLikedPinSelectedImages[PropertyStatus.ForSale] = Resource.Drawable.mapMarkerSaleSelectedLikedBg;

                Thread.Sleep(100);
				mapReady = true;
            }
            catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// An existing native circle is reused by updating its radius and centre, and the centre
		/// follows the visible region's centre when there is one. Only the creation path applies
		/// the Forms colours and sets IsDrawing, and it sets IsDrawing even when googleMap is null
		/// and no circle was added.
		/// </summary>
		void DrawSuburbCircle(SuburbCircle circle)
		{
			try
			{
				if (currentSuburbCircle != null)
				{
					currentSuburbCircle.Radius = circle.Radius;
					currentSuburbCircle.Center = formsMap.VisibleRegion == null ? new LatLng(circle.Position.Latitude, circle.Position.Longitude) : new LatLng(formsMap.VisibleRegion.Center.Latitude, formsMap.VisibleRegion.Center.Longitude);
				}
				else
				{
					CircleOptions circleOptions = new CircleOptions();
					circleOptions.InvokeCenter(new LatLng(circle.Position.Latitude, circle.Position.Longitude));
					circleOptions.InvokeRadius(circle.Radius);
					circleOptions.InvokeFillColor((int)circle.FillColor.ToAndroid());
					circleOptions.InvokeStrokeColor((int)circle.BorderColor.ToAndroid());
					circleOptions.InvokeStrokeWidth(2f);

					if (googleMap != null)
					{
						currentSuburbCircle = googleMap.AddCircle(circleOptions);
					}

					circle.IsDrawing = true;
				}
            }
            catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// Decodes the drawable, copies it into a mutable ARGB_8888 bitmap and draws the text
		/// horizontally centred, with its baseline 3 px below the middle. Text shorter than 5
		/// characters uses size 28 and longer text uses 20, so "$950" gets 28 and "$1250" gets 20.
		/// Returns null if any step throws.
		/// </summary>
		BitmapDescriptor GetCustomBitmapDescriptor(int baseBitmapReference, string text, Color textColor)
		{
			try
			{
				using (Paint paint = new Paint(PaintFlags.AntiAlias))
				using (Rect rect = new Rect())
				using (Bitmap baseImage = BitmapFactory.DecodeResource(Resources, baseBitmapReference))
				using (Bitmap bitmap = baseImage.Copy(Bitmap.Config.Argb8888, true))
				{
					paint.Color = textColor;

					if (text.Length < 5)
					{
						paint.TextSize = 28;
					}
					else
					{
						paint.TextSize = 20;
					}

					paint.GetTextBounds(text, 0, text.Length, rect);

					var xOffset = -1f;
					var yOffset = 3;

					// Uses integer halves. For a bitmap 100 px wide and text 40 px wide, x = 50 -
					// 20 - (-1) = 31, so the negative xOffset moves the text 1 px right.
					var x = ((bitmap.Width / 2) - rect.Width() / 2) - xOffset;
					var y = (bitmap.Height / 2) + yOffset;

					using (var canvas = new Canvas(bitmap))
					{
						canvas.DrawText(text, x, y, paint);

						BitmapDescriptor descriptor = BitmapDescriptorFactory.FromBitmap(bitmap);
						return descriptor;
					}
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }

			return null;
		}

		/// <summary>
		/// Removes the native circle when the Forms map has no current circle, and otherwise draws
		/// or updates it through DrawSuburbCircle.
		/// </summary>
		public void OnCurrentSuburbCircleChanged()
		{
			try
			{
				if (formsMap.CurrentSuburbCircle == null)
				{
					if (currentSuburbCircle != null)
					{
						currentSuburbCircle.Remove();
					}

					currentSuburbCircle = null;
				}
				else
				{
					DrawSuburbCircle(formsMap.CurrentSuburbCircle);
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// Removes every native earlier-search circle and recreates them all from
		/// PreviousSuburbCircles, whatever their IsDrawing flag says. Without googleMap the old
		/// circles are removed and none are added.
		/// </summary>
		public void OnSuburbCirclesChanged()
		{
			try
			{
				if (mapSuburbCircles != null)
				{
					for (int i = 0; i < mapSuburbCircles.Count; i++)
					{
						if (mapSuburbCircles[i] != null)
						{
							mapSuburbCircles[i].Remove();
						}

						mapSuburbCircles[i] = null;
					}

					mapSuburbCircles.Clear();
				}

				if (formsMap.PreviousSuburbCircles != null)
				{
					foreach (SuburbCircle searchSuburbCircle in formsMap.PreviousSuburbCircles)
					{
						CircleOptions circleOptions = new CircleOptions();
						circleOptions.InvokeCenter(new LatLng(searchSuburbCircle.Position.Latitude, searchSuburbCircle.Position.Longitude));
						circleOptions.InvokeRadius(searchSuburbCircle.Radius);
						circleOptions.InvokeFillColor((int)searchSuburbCircle.FillColor.ToAndroid());
						circleOptions.InvokeStrokeColor((int)searchSuburbCircle.BorderColor.ToAndroid());
						circleOptions.InvokeStrokeWidth(2f);

						if (googleMap != null)
						{
                            Circle drawingCircle = googleMap.AddCircle(circleOptions);
                            mapSuburbCircles.Add(drawingCircle);
                        }
					}
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
		{

		}

		/// <summary>
		/// Prepares for a new search: removes circles and markers, drops the selected pin's marker
		/// reference, clears the map, and sets redrawMapLayers so the next VisibleRegion change
		/// draws fresh layers.
		/// </summary>
		void OnNewPropertySearch()
		{
			try
			{
				redrawMapLayers = true;

				if (mapSuburbCircles != null)
				{
					foreach (Circle circle in mapSuburbCircles)
					{
						circle.Remove();
					}

					mapSuburbCircles.Clear();
				}

				if (currentlySelectedPropertyPin != null)
				{
					currentlySelectedPropertyPin.PinReference = null;
				}

				foreach (Marker marker in propertyMarkers)
				{
					marker.Remove();
				}

				propertyMarkers.Clear();

				if (googleMap != null)
				{
					// Clear also removes the current suburb circle from the map, so
					// currentSuburbCircle is released and DrawSuburbCircle adds a new one.
					googleMap.Clear();
					currentSuburbCircle = null;
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }
		}

		/// <summary>
		/// Gives the previously selected marker its unselected icon back, liked or plain, with the
		/// status text colour. It then gives the first pin whose Property equals the argument a
		/// selected icon with white text. currentlySelectedPropertyPin changes only when that pin
		/// already has a marker.
		/// </summary>
		public void OnPropertySelected(PropertyModel property)
		{
			try
			{
				if (currentlySelectedPropertyPin != null)
				{
					Marker marker = currentlySelectedPropertyPin.PinReference as Marker;
					if (marker != null)
					{
						int bitmapRef;
						string displayPrice = GetPropertyDisplayPrice(currentlySelectedPropertyPin.Property);
						Color textColor = formsMap.propertyPinTextColours[currentlySelectedPropertyPin.Property.Status].ToAndroid();

						if (currentlySelectedPropertyPin.Property.LikeState == LikeState.Liked)
						{
							bitmapRef = propertyLikedPinImages[currentlySelectedPropertyPin.Property.Status];
						}
						else
						{
							bitmapRef = propertyPinImages[currentlySelectedPropertyPin.Property.Status];
						}

						marker.SetIcon(GetCustomBitmapDescriptor(bitmapRef, displayPrice, textColor));
					}
				}

				PropertyPin pin = formsMap.PropertyPins.Where(propertyPin => propertyPin.Property == property).FirstOrDefault();
				if (pin != null)
				{
					Marker marker = pin.PinReference as Marker;
					if (marker != null)
					{
						currentlySelectedPropertyPin = pin;

						int bitmapRef;
						string displayPrice = GetPropertyDisplayPrice(property);
						Color textColor = Android.Graphics.Color.White;

						if (currentlySelectedPropertyPin.Property.LikeState == LikeState.Liked)
						{
							bitmapRef = propertyLikedPinSelectedImages[property.Status];
						}
						else
						{
							bitmapRef = propertyPinSelectedImages[property.Status];
						}

						marker.SetIcon(GetCustomBitmapDescriptor(bitmapRef, displayPrice, textColor));
					}
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex);
            }
		}

		/// <summary>
		/// Trims a leading '$', keeps only digits and dots, then trims trailing dots. For example,
		/// "$1,250.00 pw" becomes "1250.00" and "$450." becomes "450".
		/// </summary>
		string GetNumbers(string input)
		{
			string stringCleanup = input.TrimStart('$');
			string output = new string((stringCleanup.ToArray().Where(c => Char.IsDigit(c) || c == '.').ToArray<char>())).TrimEnd('.');
			return output;
		}

		/// <summary>
		/// Returns "POA" when Price is 0 or the text contains "poa" or "price on application" in
		/// any case. Otherwise it returns Culture.CurrencySymbol followed by the digits from
		/// GetNumbers, so "$1,250 per week" yields the symbol and "1250".
		/// </summary>
		string GetPropertyDisplayPrice(PropertyModel property)
		{
			string displayPrice = property.DisplayPrice;

			if (property.Price == 0 ||
				displayPrice.ToLower().Contains("poa") ||
				displayPrice.ToLower().Contains("price on application"))
			{
				displayPrice = "POA";
			}
			else
			{
				displayPrice = string.Format(Culture.CurrencySymbol + "{0}", GetNumbers(displayPrice));
			}

			return displayPrice;
		}

		/// <summary>
		/// Matches a marker to a pin by exact position equality and returns the first match, or
		/// null when no pin matches or an exception is logged.
		/// </summary>
		PropertyPin GetCustomPin(Marker annotation)
		{
			try
			{
				var position = new Xamarin.Forms.Maps.Position(annotation.Position.Latitude, annotation.Position.Longitude);

				foreach (PropertyPin propertyPin in formsMap.PropertyPins)
				{
					if (propertyPin.Pin.Position == position)
					{
						return propertyPin;
					}
				}
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }

			return null;
		}

		/// <summary>
		/// Called by the map when a marker's info window is about to show. It reports the pin's
		/// property to the Forms map; a marker with no matching pin makes the property access
		/// throw, which is caught and logged. Returning null leaves the map's default contents in
		/// place.
		/// </summary>
		public Android.Views.View GetInfoContents(Marker marker)
		{
			try
			{
				var propertyPin = GetCustomPin(marker);
				formsMap.OnPropertySelectedFromMap?.Invoke(propertyPin.Property);
			}
			catch (Exception ex)
            {
				Console.WriteLine(ex.Message);
            }

			return null;
		}

		/// <summary>
		/// Returning null makes the map ask GetInfoContents for the contents and use the default
		/// window frame.
		/// </summary>
		public Android.Views.View GetInfoWindow(Marker marker)
		{
			return null;
		}
    }
}
