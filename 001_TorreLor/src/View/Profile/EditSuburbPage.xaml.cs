/*
 * Lets the user change a suburb's search circle on a map and save the new center and radius back
 * into the SuburbModel that was passed in. The constructor builds and binds the view model and
 * subscribes to the map's native-load and radius-change events. Once the native map has loaded,
 * SuburbMap_LoadMap draws the circle, centers the map on it and sets mapLoaded, which gates the
 * slider handler. The slider snaps the radius to 200 m steps and redraws both the circle and the
 * visible region. On save, the circle's values are copied into the model, SuburbRadiusSaved and
 * the optional callback fire, and the page navigates back. Both back paths instead drop the last
 * entry of CurrentSuburbs.
 */
using TorreLor.Extensions;
using TorreLor.Model;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using TorreLor.CustomRenderers.Maps;
using TorreLor.Services;
using Xamarin.Forms.Xaml;
using Distance = Xamarin.Forms.Maps.Distance;

namespace TorreLor.View.Profile
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditSuburbPage : ContentPage
    {
        /// <summary>
        /// Raised with the constructor's SuburbModel instance after its coordinates and radius have
        /// been overwritten from the map circle.
        /// </summary>
        public event EventHandler<SuburbModel> SuburbRadiusSaved;
        /// <summary>
        /// Added to the radius to size the visible region so the circle's edge stays inside the
        /// screen; a 1000 m radius gives a 1200 m region radius.
        /// </summary>
        private static readonly double mapPaddingInMeters = 200;
        /// <summary>
        /// Optional; invoked on save, right after SuburbRadiusSaved.
        /// </summary>
        private Action callbackOnChanged;

        private ViewModel.Profile.EditSuburbPageViewModel vm;
        /// <summary>
        /// Stays false until the circle exists, because the slider handler dereferences
        /// CurrentSuburbCircle.
        /// </summary>
        private bool mapLoaded = false;

        public EditSuburbPage(SuburbModel suburb, List<SuburbModel> currentSuburbs, bool SkipAddPage = false, Action callbackOnChanged = null)
        {
            this.callbackOnChanged = callbackOnChanged;
            NavigationPage.SetBackButtonTitle(this, "");

            vm = new ViewModel.Profile.EditSuburbPageViewModel(this);
            vm.Suburb = suburb;
            vm.Radius = suburb.Radius;
            vm.SkipAddPage = SkipAddPage;
            vm.CurrentSuburbs = currentSuburbs;

            vm.BackCommand = new Command(async () => 
            {
                try
                {
                    // Removes the last entry of the shared list when leaving without saving; an
                    // empty or null list is left alone.
                    if (vm.CurrentSuburbs?.Count > 0)
                    {
                        vm.CurrentSuburbs.RemoveAt(vm.CurrentSuburbs.Count-1);
                    }
                
                    await NavigationService.NavigateBack(true);
                }
                catch (Exception ex)
                {
                    Logger.LogError(nameof(EditSuburbPage), "BackCommand", ex);
                }
            });

            // Set before InitializeComponent so the XAML bindings resolve against vm as soon as
            // they are created.
            BindingContext = vm;

            InitializeComponent();

            // Subscribed after InitializeComponent, since that call creates SuburbMap.
            SuburbMap.OnNativeMapLoaded += SuburbMap_LoadMap;
            SuburbMap.OnRadioChanged += OnRadioChanged;

            SuburbMap.HasScrollEnabled = true;
            SuburbMap.HasZoomEnabled = true;
            SuburbMap.EditingSuburb = true;
        }

        private void OnRadioChanged()
        {
            try
            {
                // Takes the circle's radius as changed on the map itself, without the 200 m
                // rounding the slider applies.
                vm.RawRadius = SuburbMap.CurrentSuburbCircle.Radius;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditSuburbPage), "OnRadioChanged", ex);
            }
        }

        // As we don't have selected property here, We need to set the map to where we in the page when first page opens
        private void SuburbMap_LoadMap()
        {
            try
            {
                SuburbMap.OnNewPropertySearch?.Invoke();
                SuburbMap.SelectedProperty = null;
                SuburbMap.PreviousSuburbCircles = null;

                // The circle starts at the suburb's stored position and radius, and the region is
                // padded by mapPaddingInMeters around it.
                Position currentSuburbPosition = new Position(vm.Suburb.Latitude, vm.Suburb.Longitude);
                Distance regionDistance = Distance.FromMeters(vm.Suburb.Radius + mapPaddingInMeters);

                SuburbMap.CurrentSuburbCircle = new SuburbCircle(currentSuburbPosition, vm.Suburb.Radius, Colors.Orange.MultiplyAlpha(0.15), Colors.Orange.MultiplyAlpha(0.5));
                SuburbMap.OnCurrentSuburbCircleChanged?.Invoke();

                MapSpan mapSpan = MapSpan.FromCenterAndRadius(currentSuburbPosition, regionDistance);
                SuburbMap.MoveToRegion(mapSpan);

                mapLoaded = true;

                // This helps to navigate back without Radio changed event
                vm.RawRadius = SuburbMap.CurrentSuburbCircle.Radius;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditSuburbPage), "SuburbMap_LoadMap", ex);
            }
        }

        private void RadiusSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (!mapLoaded)
                return;

            //Rounding the radius to a fixed interval
            int radiusInterval = 200;
            // Snaps to the nearest multiple of 200 m: 1130 gives 5.65, which rounds to 6, so 1200.
            // Math.Round rounds midpoints to even, so both 1100 and 1300 become 1200.
            vm.Radius = radiusInterval * Math.Round(e.NewValue / radiusInterval);

            SuburbMap.CurrentSuburbCircle.Radius = vm.Radius;
            SuburbMap.OnCurrentSuburbCircleChanged?.Invoke();

            //Maintain map center and recalculate padding (regionDistance)
            Position mapCenter = SuburbMap.VisibleRegion == null? SuburbMap.CurrentSuburbCircle.Position: SuburbMap.VisibleRegion.Center;
            // The region is recentered on the current visible center rather than the circle, which
            // keeps any panning. It falls back to the circle's position when VisibleRegion is
            // null.
            Distance regionDistance = Distance.FromMeters(vm.Radius + mapPaddingInMeters);

            MapSpan mapSpan = MapSpan.FromCenterAndRadius(mapCenter, regionDistance);
            SuburbMap.MoveToRegion(mapSpan);

            if (DeviceInfoService.IsIOS)
            {
                // On IOS, this has to be nudged.
                SuburbMap.NudgeMap();
            }
        }

        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Marks the view model as saving while the model is updated and navigation runs.
                vm.IsSaving = true;

                OnSuburbRadiusSaved(vm.Suburb);

                if (vm.SkipAddPage)
                {
                    // With SkipAddPage set, this removes the page directly below this one, so
                    // NavigateBack returns two levels instead of one.
                    NavigationService.Navigation.RemovePage(NavigationService.Navigation.NavigationStack[this.Navigation.NavigationStack.Count - 2]);
                }

                await NavigationService.NavigateBack(true);
                vm.IsSaving = false;
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditSuburbPage), "btnSave_Clicked", ex);
            }
        }

        private void OnSuburbRadiusSaved(SuburbModel suburb)
        {
            try
            {
                // The map values are copied only if either center coordinate is nonzero. A circle
                // at 0,0 leaves the suburb's position and radius unchanged.
                if (SuburbMap.CurrentSuburbCircle.CenterLatitude != 0 || SuburbMap.CurrentSuburbCircle.CenterLongitude != 0)
                {
                    suburb.Latitude = SuburbMap.CurrentSuburbCircle.CenterLatitude;
                    suburb.Longitude = SuburbMap.CurrentSuburbCircle.CenterLongitude;
                    suburb.Radius = SuburbMap.CurrentSuburbCircle.Radius;
                }

                SuburbRadiusSaved?.Invoke(this, suburb);

                callbackOnChanged?.Invoke();
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(EditSuburbPage), "OnSuburbRadiusSaved", ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Trims CurrentSuburbs the same way BackCommand does before letting the base class
                // handle the hardware back button.
                if (vm.CurrentSuburbs?.Count > 0)
                {
                    vm.CurrentSuburbs.RemoveAt(vm.CurrentSuburbs.Count - 1);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(nameof(AddSuburbPage), "OnBackButtonPressed", ex);
            }

            return base.OnBackButtonPressed();
        }
    }
}
