/*
 * Lets the user pinch-zoom, drag and double-tap to zoom a single child view, and on iOS turns a
 * wide horizontal drag at normal scale into a swipe command. The gesture handlers share the
 * private scale and offsets. They move Content through its Scale and Translation properties and
 * publish committed state to the bindable properties when a gesture ends. Pinch and double-tap set
 * flags that make pan updates be dropped until a timer clears them.
 */
using System;
using TorreLor.Services;
using Xamarin.Forms;

namespace TorreLor.CustomRenderers
{
    internal class ZoomableContainerView : ContentView
    {
        /// <summary>
        /// A pinch can go OVERSHOOT below 1, to 0.8, before springing back; LENGTH is the animation
        /// time in milliseconds and also how long pan stays blocked after a pinch or tap.
        /// </summary>
        private const double MIN_SCALE = 1;
        private const double MAX_SCALE = 4;
        private const double OVERSHOOT = 0.2;
        private const uint LENGTH = 250;

        /// <summary>
        /// CurrentScale, Xoffset and MaxTranslationX are written only when a pinch or pan ends, on
        /// a double-tap or on reset; CurrentScale reads 0 until the first size allocation sets it
        /// to 1.
        /// </summary>
        public static readonly BindableProperty CurrentScaleProperty = BindableProperty.Create(nameof(CurrentScale), typeof(double), typeof(ZoomableContainerView), 0.0, BindingMode.OneWay);
        public static readonly BindableProperty XoffsetProperty = BindableProperty.Create(nameof(Xoffset), typeof(double), typeof(ZoomableContainerView), 0.0, BindingMode.OneWay);
        public static readonly BindableProperty MaxTranslationXProperty = BindableProperty.Create(nameof(MaxTranslationX), typeof(double), typeof(ZoomableContainerView), 0.0, BindingMode.OneWay);
        public static readonly BindableProperty SwipeLeftCommandProperty = BindableProperty.Create(nameof(SwipeLeftCommand), typeof(Command), typeof(ZoomableContainerView), null, BindingMode.OneWay);
        public static readonly BindableProperty SwipeRightCommandProperty = BindableProperty.Create(nameof(SwipeRightCommand), typeof(Command), typeof(ZoomableContainerView), null, BindingMode.OneWay);

        public double CurrentScale
        {
            get => (double)GetValue(CurrentScaleProperty);
            set => SetValue(CurrentScaleProperty, value);
        }

        public double Xoffset
        {
            get => (double)GetValue(XoffsetProperty);
            set => SetValue(XoffsetProperty, value);
        }

        public double MaxTranslationX
        {
            get => (double)GetValue(MaxTranslationXProperty);
            set => SetValue(MaxTranslationXProperty, value);
        }

        public Command SwipeLeftCommand
        {
            get => (Command)GetValue(SwipeLeftCommandProperty);
            set => SetValue(SwipeLeftCommandProperty, value);

        }
        public Command SwipeRightCommand
        {
            get => (Command)GetValue(SwipeRightCommandProperty);
            set => SetValue(SwipeRightCommandProperty, value);
        }

        /// <summary>
        /// currentScale follows the pinch live, while xOffset and yOffset hold the translation
        /// committed at the end of the last gesture, measured for a top-left anchor.
        /// </summary>
        private double currentScale = MIN_SCALE;
        private double startScale = MIN_SCALE;
        private double xOffset = 0;
        private double yOffset = 0;
        private double startX;
        private double startY;

        private bool startPinch = false;
        private bool startTap = false;
        private bool isPanLeft = false;
        private double panDistance = 0;

        public ZoomableContainerView()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);

            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);

            var tap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 2
            };
            tap.Tapped += OnTapped;
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// Each size change snaps translation to zero and eases scale back to 1, discarding any
        /// zoom.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            Content.AnchorX = 0.5;
            Content.AnchorY = 0.5;
            ResetView(0u, Easing.SpringOut);
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Resets state and publishes scale 1 and zero offsets straight away, while the animations
        /// are still running.
        /// </summary>
        private void ResetView(uint translateLength, Easing scaleEasing)
        {
            Content.ScaleTo(MIN_SCALE, LENGTH, scaleEasing);
            Content.TranslateTo(0, 0, translateLength, Easing.CubicInOut);

            currentScale = MIN_SCALE;
            CurrentScale = MIN_SCALE;
            xOffset = 0;
            yOffset = 0;
            MaxTranslationX = 0;
            Xoffset = xOffset;
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            // Set on every update, so pan stays blocked during the pinch.
            startPinch = true;
            switch (e.Status)
            {
                case GestureStatus.Started:
                    // A top-left anchor lets the math below treat the offsets as the position of
                    // the content's top-left corner.
                    startScale = Content.Scale;
                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;

                case GestureStatus.Running:
                    // e.Scale is the change since the last update, weighted by startScale: from
                    // startScale 2, an update of 1.05 adds 0.1.
                    currentScale += (e.Scale - 1) * startScale;
                    currentScale = Math.Min(MAX_SCALE, Math.Max(MIN_SCALE - OVERSHOOT, currentScale));

                    // Maps the pinch point from a fraction of this view to a fraction of the
                    // content: with Content.X 0, xOffset -100, both widths 400, startScale 2 and
                    // ScaleOrigin.X 0.5, originX = (0.5+0.25)*0.5 = 0.375.
                    var renderedX = Content.X + xOffset;
                    var deltaX = renderedX / Width;
                    var deltaWidth = Width / (Content.Width * startScale);
                    var originX = (e.ScaleOrigin.X - deltaX) * deltaWidth;

                    var renderedY = Content.Y + yOffset;
                    var deltaY = renderedY / Height;
                    var deltaHeight = Height / (Content.Height * startScale);
                    var originY = (e.ScaleOrigin.Y - deltaY) * deltaHeight;

                    // Keeps that content point under the fingers: at currentScale 2.5, targetX =
                    // -100 - 0.375*400*0.5 = -175, and -175 + 2.5*400*0.375 is again 200.
                    var targetX = xOffset - (originX * Content.Width) * (currentScale - startScale);
                    var targetY = yOffset - (originY * Content.Height) * (currentScale - startScale);

                    // Below scale 1 the translation is unclamped until release; otherwise it stays
                    // between -(s-1) content widths and 0, so no edge shows: 400 wide at scale 2.5
                    // gives -600 to 0.
                    if (currentScale < MIN_SCALE)
                    {
                        Content.TranslationX = targetX * currentScale;
                        Content.TranslationY = targetY * currentScale;
                    }
                    else
                    {
                        Content.TranslationX = Math.Min(0, Math.Max(targetX, -Content.Width * (currentScale - 1)));
                        Content.TranslationY = Math.Min(0, Math.Max(targetY, -Content.Height * (currentScale - 1)));
                    }
                    Content.Scale = currentScale;
                    break;

                case GestureStatus.Completed:
                    // An overshot pinch springs back; otherwise the final translation becomes the
                    // committed offset.
                    if (currentScale < MIN_SCALE)
                    {
                        ResetView(62u, Easing.SpringOut);
                    }
                    else
                    {
                        xOffset = Content.TranslationX;
                        yOffset = Content.TranslationY;
                        var MaxXOffset = Content.Scale * Content.Width - Content.Width;
                        MaxTranslationX = MaxXOffset;
                        Xoffset = xOffset;
                        CurrentScale = currentScale;
                    }

                    // Returning false makes the timer fire only once.
                    Device.StartTimer(TimeSpan.FromMilliseconds(LENGTH), () =>
                    {
                        startPinch = false;
                        return false;
                    });
                    break;
            }
        }

        private void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            if (startPinch || startTap)
            {
                return;
            }

            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    startX = e.TotalX;
                    startY = e.TotalY;
                    isPanLeft = false;
                    panDistance = 0;

                    Content.AnchorX = 0;
                    Content.AnchorY = 0;
                    break;
                case GestureStatus.Running:
                    // isPanLeft sticks once the drag has gone left at any point, and panDistance
                    // keeps the largest horizontal reach.
                    if (e.TotalX < 0)
                    {
                        isPanLeft = true;
                    }
                    var distance = Math.Abs(e.TotalX);
                    if (panDistance < distance)
                    {
                        panDistance = distance;
                    }

                    // At scale 1 the limit is 0, so dragging cannot move the content; above it,
                    // the drag adds to the committed offset under the same clamp as a pinch.
                    var MaxXOffset = Content.Scale * Content.Width - Content.Width;
                    Content.TranslationX = Math.Min(0, Math.Max(-MaxXOffset, xOffset + e.TotalX - startX));

                    var MaxYOffset = Content.Scale * Content.Height - Content.Height;
                    Content.TranslationY = Math.Min(0, Math.Max(-MaxYOffset, yOffset + e.TotalY - startY));
                    break;
                case GestureStatus.Completed:
                    // On iOS, at a published scale of 1 or below, a drag wider than 50 units runs
                    // the left or right swipe command and leaves the committed offsets unchanged.
                    if (CurrentScale <= 1.0 && panDistance > 50 && DeviceInfoService.IsIOS)
                    {
                        var actionCommand = isPanLeft ? SwipeLeftCommand : SwipeRightCommand;
                        if (actionCommand != null && actionCommand.CanExecute(null))
                            actionCommand.Execute(null);
                        isPanLeft = false;
                        return;
                    }
                    xOffset = Content.TranslationX;
                    yOffset = Content.TranslationY;
                    Xoffset = xOffset;
                    break;
            }
        }

        private void OnTapped(object sender, EventArgs e)
        {
            startTap = true;
            if (Content.Scale > 1.0)
            {
                ResetView(LENGTH, Easing.CubicInOut);
            }
            else
            {
                // Translation stays zero, but a centered 4x zoom puts the left edge 1.5 content
                // widths left of where it was, so xOffset stores that as the top-left-anchored
                // equivalent: 400 wide gives -600, midway in the 0 to -1200 range.
                Content.AnchorX = Content.AnchorY = 0.5;
                Content.ScaleTo(MAX_SCALE, LENGTH, Easing.CubicInOut);
                currentScale = MAX_SCALE;
                CurrentScale = MAX_SCALE;
                var MaxXOffset = MAX_SCALE * Content.Width - Content.Width;
                MaxTranslationX = MaxXOffset;
                xOffset = -(3.0 * Content.Width / 2);
                yOffset = -(3.0 * Content.Height / 2);
                Xoffset = xOffset;

            }
            Device.StartTimer(TimeSpan.FromMilliseconds(LENGTH), () =>
            {
                startTap = false;
                return false;
            });
        }
    }
}
