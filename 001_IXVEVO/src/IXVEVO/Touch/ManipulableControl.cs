/*
 * Moves, rotates and scales a WPF UserControl through one scale, rotate and translate transform,
 * and can throw the control so it drifts, spins, bounces off bounds and slows to a stop. Each
 * plain setter rebuilds one child of a private TransformGroup, assigns a frozen copy to
 * RenderTransform and mirrors the value into a dependency property, whose change callback calls
 * the setter back, so either side can be set or bound. CreateMomentum starts a worker thread that
 * marshals ManipulateControl onto the UI dispatcher each tick, then shrinks the speeds with
 * ApproachZero.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Input;
using IXVEVO.Visuals;

/*
 *  This class represents a control that can have any movement can be changed at any time, 
 *  with a momentum using a back thread.  This is useful for SlideBoxItems that can already be moved.  
 */
namespace IXVEVO.Touch
{
    public class ManipulableControl : UserControl, IVirtualizable
    {
        #region Constants

        //Minimum and Maximum size of a ManipulableControl
        public const double MIN_HEIGHT = 70;
        /// <summary>
        /// Checked only by the Scale setter, against the control's scaled height and width.
        /// </summary>
        public const double MIN_WIDTH = 70;
        public const double MAX_HEIGHT = 600;
        public const double MAX_WIDTH = 600;

        //Sleep time for momentum loop in ms
        public const int MOVEMENT_SLEEP_TIME = 16;

        //Amounts for theta and movement of control to deccelerate by per MOVEMENT_SLEEP_TIME
        public const double THETA_DECELERATION = 0.28;
        /// <summary>
        /// Both are subtracted once per 16 ms tick, so a speed of 28 per tick stops after 10 ticks,
        /// about 160 ms.
        /// </summary>
        public const double MOVE_DECELERATION = 2.8;

        #endregion

        #region Private Fields

        //Thread with will be used for the various movements of the ManipulableControl
        private Thread MomentumThread;

        /// <summary>
        /// Only the base IVirtualizable methods below read or write this flag.
        /// </summary>
        private bool _virtualized = false;

        /// <summary>
        /// Matches ManipulateControl so Dispatcher.Invoke can pass the three values and hand back
        /// the possibly reversed movement.
        /// </summary>
        private delegate Point ManipDelegate(double theta, Point movement, Point bounds);
        #endregion

        #region Control Fields

        #region Scale
        //TransformGroup which stores a transform for each property
        // 0 - Scale transformation
        // 1 - Rotation Transformation
        // 2 - Translation Transformation
        private TransformGroup UnfrozenTG;
        /// <summary>
        /// UnfrozenTG is the editable copy; RenderTransform only receives frozen copies of it.
        /// Every getter casts RenderTransform back to a TransformGroup and reads a child by index,
        /// so that group must keep scale, rotate and translate at indexes 0, 1 and 2.
        /// </summary>
        public virtual double Scale
        {
            get
            {
                return ((ScaleTransform)((TransformGroup)RenderTransform).Children[0]).ScaleX;
            }
            set
            {
                // The new size must pass the minimum on at least one side and the maximum on at
                // least one side. For a 200 by 100 control, 0.5 gives 100 by 50 and is applied,
                // while 0.3 gives 60 by 30 and is ignored. Before layout ActualHeight is 0, so any
                // value is applied.
                if (((ActualHeight * value > MIN_HEIGHT || ActualWidth * value > MIN_WIDTH) && (ActualHeight * value < MAX_HEIGHT || ActualWidth * value < MAX_WIDTH)) || ActualHeight == 0)
                {
                    UnfrozenTG.Children[0] = new ScaleTransform(value, value, ActualWidth / 2, ActualHeight / 2);
                    RenderTransform = UnfrozenTG.GetAsFrozen() as TransformGroup;
                }
                // Setting ScaleProp fires OnScalePropertyChanged, which calls this setter again;
                // on that second pass the values match and the round trip ends.
                if (ScaleProp != value)
                {
                    // ScaleProp takes the requested value even when the check above left the
                    // transform alone, so it can differ from what the getter returns.
                    ScaleProp = value;
                }
            }
        }
        public static readonly DependencyProperty ScaleProperty =
            DependencyProperty.Register("ScaleProp", typeof(double), typeof(ManipulableControl),
                new PropertyMetadata(1.0, new PropertyChangedCallback(OnScalePropertyChanged)));
        public double ScaleProp
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        /// <summary>
        /// Sends bound or styled values through the plain setter so the transform is rebuilt.
        /// </summary>
        private static void OnScalePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.Scale = (double)e.NewValue;
        }
        #endregion


        #region Angle

        //This code is essentially the same for every property

        public virtual double Angle
        {
            get
            {
                return ((RotateTransform)((TransformGroup)RenderTransform).Children[1]).Angle;
            }
            set
            {
                // The pivot is the control's center at the moment of setting; a later size change
                // leaves the old pivot until Angle is set again.
                UnfrozenTG.Children[1] = new RotateTransform(value, ActualWidth / 2, ActualHeight / 2);
                RenderTransform = UnfrozenTG.GetAsFrozen() as TransformGroup;
                if (AngleProp != value)
                {
                    AngleProp = value;
                }
            }
        }
        public static readonly DependencyProperty AngleProperty =
          DependencyProperty.Register("AngleProp", typeof(double), typeof(ManipulableControl),
              new PropertyMetadata(0.0, new PropertyChangedCallback(OnAnglePropertyChanged)));
        public double AngleProp
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }
        private static void OnAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.Angle = (double)e.NewValue;
        }
        #endregion

        #region X Position
        public virtual double X
        {
            get
            {
                return ((TranslateTransform)((TransformGroup)RenderTransform).Children[2]).X;
            }
            set
            {
                // Y is read from the current RenderTransform, so the existing vertical offset is
                // kept while X changes.
                UnfrozenTG.Children[2] = new TranslateTransform(value, Y);
                RenderTransform = UnfrozenTG.GetAsFrozen() as TransformGroup;
                if (XProp != value)
                {
                    XProp = value;
                }
            }
        }
        public static readonly DependencyProperty XProperty =
         DependencyProperty.Register("XProp", typeof(double), typeof(ManipulableControl),
             new PropertyMetadata(0.0, new PropertyChangedCallback(OnXPropertyChanged)));
        public double XProp
        {
            get { return (double)GetValue(XProperty); }
            set { SetValue(XProperty, value); }
        }
        private static void OnXPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.X = (double)e.NewValue;
        }
        #endregion

        #region Y Position
        public virtual double Y
        {
            get
            {
                return ((TranslateTransform)((TransformGroup)RenderTransform).Children[2]).Y;
            }
            set
            {
                // Like X, this keeps the current horizontal offset by reading X from
                // RenderTransform.
                UnfrozenTG.Children[2] = new TranslateTransform(X, value);
                RenderTransform = UnfrozenTG.GetAsFrozen() as TransformGroup;
                if (YProp != value)
                {
                    YProp = value;
                }
            }
        }
        public static readonly DependencyProperty YProperty =
         DependencyProperty.Register("YProp", typeof(double), typeof(ManipulableControl),
             new PropertyMetadata(0.0, new PropertyChangedCallback(OnYPropertyChanged)));
        public double YProp
        {
            get { return (double)GetValue(YProperty); }
            set { SetValue(YProperty, value); }
        }
        private static void OnYPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.Y = (double)e.NewValue;
        }
        
        #endregion

        #region Z

        public virtual int Z
        {
            get
            {
                return (int)GetValue(Canvas.ZIndexProperty);
            }
            set
            {
                // Stored in the ZIndex attached property, so it affects stacking only where the
                // parent panel reads that property.
                SetValue(Canvas.ZIndexProperty, value);
                if (ZProp != value)
                {
                    ZProp = value;
                }
            }
        }
        public static readonly DependencyProperty ZProperty =
         DependencyProperty.Register("ZProp", typeof(int), typeof(ManipulableControl),
             new PropertyMetadata(0, new PropertyChangedCallback(OnZPropertyChanged)));
        public int ZProp
        {
            get { return (int)GetValue(ZProperty); }
            set { SetValue(ZProperty, value); }
        }
        private static void OnZPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.Z = (int)e.NewValue;
        }
        
        #endregion

        #region Scaled Width

        //The scaled width is the width of the control after the scaling transform has been applied to it
        public virtual double ScaledWidth
        {
            get
            {
                return (ActualWidth * Scale);
            }
            set
            {
                // The width request becomes a uniform scale: a 200-wide control asked for 300 gets
                // Scale 1.5, and the height grows by the same factor. Scale's limits still apply.
                Scale = (value / ActualWidth);
                if (ScaledWidthProp != value)
                {
                    ScaledWidthProp = value;
                }
            }
        }
        public static readonly DependencyProperty ScaledWidthProperty =
            DependencyProperty.Register("ScaledWidthProp", typeof(double), typeof(ManipulableControl),
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnScaledWidthPropertyChanged)));
        public double ScaledWidthProp
        {
            get { return (double)GetValue(ScaledWidthProperty); }
            set { SetValue(ScaledWidthProperty, value); }
        }
        private static void OnScaledWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.ScaledWidth = (double)e.NewValue;
        }
        #endregion

        #region Scaled Height

        //The scaled height is the height of the control after the scaling transform has been applied to it
        public virtual double ScaledHeight
        {
            get
            {
                return (ActualHeight * Scale);
            }
            set
            {
                // As with width, a 100-high control asked for 50 gets Scale 0.5 on both axes.
                Scale = (value / ActualHeight);
                if (ScaledHeightProp != value)
                {
                    ScaledHeightProp = value;
                }
            }
        }
        public static readonly DependencyProperty ScaledHeightProperty =
          DependencyProperty.Register("ScaledHeightProp", typeof(double), typeof(ManipulableControl),
              new PropertyMetadata(0.0, new PropertyChangedCallback(OnScaledHeightPropertyChanged)));
        public double ScaledHeightProp
        {
            get { return (double)GetValue(ScaledHeightProperty); }
            set { SetValue(ScaledHeightProperty, value); }
        }
        private static void OnScaledHeightPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.ScaledHeight = (double)e.NewValue;
        }

        #endregion
        
        #region Scaled X Position
        //This is the min-X value of the left edge of the scaedled control
        public virtual double ScaledX
        {
            get
            {
                // Scaling pivots on the center, so the left edge moves in by half the lost width.
                // With ActualWidth 200, Scale 0.5 and X 10, the result is 10 + 100 - 50 = 60.
                // Rotation is ignored.
                return (X + ((ActualWidth / 2) - ScaledWidth / 2));
            }
            set
            {
                // Inverse of the getter: a requested ScaledX of 60 with the same sizes gives X =
                // 60 - 100 + 50 = 10.
                X = value - (ActualWidth / 2) + ScaledWidth / 2;
                if (ScaledXProp != value)
                {
                    ScaledXProp = value;
                }
            }
        }
        public static readonly DependencyProperty ScaledXProperty =
         DependencyProperty.Register("ScaledXProp", typeof(double), typeof(ManipulableControl),
             new PropertyMetadata(0.0, new PropertyChangedCallback(OnScaledXPropertyChanged)));
        public double ScaledXProp
        {
            get { return (double)GetValue(ScaledXProperty); }
            set { SetValue(ScaledXProperty, value); }
        }
        private static void OnScaledXPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.ScaledX = (double)e.NewValue;
        }
        #endregion

        #region Scaled Y Position
        //This is the min-y value of the bottom edge of the scaled control
        public virtual double ScaledY
        {
            get
            {
                // This gives the smallest y of the scaled box, with the same center-pivot offset
                // as ScaledX and rotation ignored.
                return (Y + ((ActualHeight / 2) - ScaledHeight / 2));
            }
            set
            {
                Y = value - (ActualHeight / 2) + ScaledHeight / 2;
                if (ScaledYProp != value)
                {
                    ScaledYProp = value;
                }
            }
        }
        public static readonly DependencyProperty ScaledYProperty =
         DependencyProperty.Register("ScaledYProp", typeof(double), typeof(ManipulableControl),
             new PropertyMetadata(0.0, new PropertyChangedCallback(OnScaledYPropertyChanged)));
        public double ScaledYProp
        {
            get { return (double)GetValue(ScaledYProperty); }
            set { SetValue(ScaledYProperty, value); }
        }
        private static void OnScaledYPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ManipulableControl control = d as ManipulableControl;
            control.ScaledY = (double)e.NewValue;
        }

        #endregion

  
        #endregion
        
        #region Constructors
        public ManipulableControl()
            : base()
        {
            UnfrozenTG = new TransformGroup();
            //Always 3 tranforms in the exact following order (this makes it easier to change them)
            UnfrozenTG.Children.Add(new ScaleTransform());//1
            UnfrozenTG.Children.Add(new RotateTransform());//2
            UnfrozenTG.Children.Add(new TranslateTransform());//3

            // Must come before the next line, because the X and Y setters read each other's
            // current value from RenderTransform.
            RenderTransform = UnfrozenTG.GetAsFrozen() as TransformGroup;

            X = Y = 0;
        }
        #endregion
        #region Control Methods
        //Function is used to start the momentum thread using the specified speed and direction
        public void CreateMomentum(double theta, Point movePoint, Point bounds)
        {
            // Only the latest thread is kept, so a previous momentum thread that is still running
            // is stopped first.
            if (MomentumThread != null)
            {
                // Aborting ends the old thread, so only one momentum loop drives the control at a
                // time.
                MomentumThread.Abort();
            }
            // The lambda captures this call's arguments, so each thread works on its own speeds.
            MomentumThread = new Thread(() => Momentum(theta, movePoint, bounds));
            MomentumThread.Start();
        }

        //This thread is created when the control is released, while it slows down to a stop at a uniform rate of decceleration.
        protected virtual void Momentum(double thetaDiff, Point movePointDiff, Point bounds)
        {
            // Runs until rotation and both axes have all decayed to exactly 0; ApproachZero clamps
            // to 0, so the loop does reach it.
            while (!(thetaDiff == 0 && movePointDiff.X == 0 && movePointDiff.Y == 0))
            {
                //Invoke on main thread (because you can't attempt to do anything with a control that was created on another thread; that  would be bad.
                try
                {
                    
                    // Invoke blocks until the UI thread has run ManipulateControl. Its return
                    // value replaces the movement, so a bounce's reversed sign carries into later
                    // ticks.
                    movePointDiff = (Point)Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ManipDelegate(ManipulateControl), thetaDiff, movePointDiff, bounds);
                }
                catch
                {
                    // Any exception from the dispatcher call ends the loop, leaving the control
                    // wherever it stopped.
                    break;
                }
                thetaDiff = ApproachZero(thetaDiff, THETA_DECELERATION);
                // For a movement of (10, 0), the control moves 10, then 7.2, 4.4 and 1.6 on later
                // ticks before the speed hits 0 and the loop exits, 23.2 in all.
                movePointDiff = ApproachZero(movePointDiff, MOVE_DECELERATION);
                Thread.Sleep(MOVEMENT_SLEEP_TIME);
            }
        }

        //Method called to manipulate the control using the provided values
        private Point ManipulateControl(double theta, Point movement, Point bounds)
        {
            // The test uses the scaled box's center, which works out to X + ActualWidth / 2. With
            // bounds.X of 1000, a center at 990 and movement.X of 20 would reach 1010, so
            // movement.X becomes -20 and the control moves back to 970 on this same tick.
            if (ScaledX + ScaledWidth / 2 + movement.X >= bounds.X ||
                  ScaledX + ScaledWidth / 2 + movement.X <= 0)
            {
                movement.X = -movement.X;
            }
            // Because && binds tighter than ||, the low-side flip applies only while the center is
            // currently above 0, whereas the high side always flips at bounds.Y.
            if (ScaledY + ScaledHeight / 2 + movement.Y >= bounds.Y ||
                 ScaledY + ScaledHeight / 2 + movement.Y <= 0 && ScaledY + ScaledHeight / 2 > 0)
            {
                movement.Y = -movement.Y;
            }
            // Rotation has no bounds and is never reversed; RotateTransform takes degrees, so
            // theta is degrees per tick.
            Angle += theta;

            X += movement.X;
            Y += movement.Y;
            return movement;

        }
        
        //Stop should ALWAYS be called by derived classes, otherwise a running MomentumThread keeps the application from closing.
        public virtual void Stop()
        {
            // With no thread yet created, this does nothing.
            if (MomentumThread != null)
            {
                MomentumThread.Abort();
            }
        }

        /// <summary>
        /// Moves toward zero by step without crossing it. For example, 1.0 with step 2.8 gives
        /// 0, and -5 gives -2.2.
        /// </summary>
        private static double ApproachZero(double original, double step)
        {
            if (original > 0)
            {
                original -= step;
                if (original < 0)
                {
                    original = 0;
                }
            }
            else if (original < 0)
            {
                original += step;
                if (original > 0)
                {
                    original = 0;
                }
            }
            return original;
        }

        private static Point ApproachZero(Point original, double step)
        {
            double theta;
            bool bothAxesMoving = original.X != 0 && original.Y != 0;
            if (original.X != 0)
            {
                // The step is split along the direction of motion so both axes shrink in
                // proportion. For (3, 4) the angle gives cos 0.6 and sin 0.8, so a step of 2.8
                // removes 1.68 and 2.24 and leaves (1.32, 1.76).
                theta = Math.Atan(Math.Abs(original.Y / original.X));
            }
            else
            {
                // With no X speed the whole step goes to Y; ApproachZero leaves the zero X
                // unchanged.
                theta = Math.PI / 2;
            }
            double addX = step * Math.Cos(theta);
            double addY = step * Math.Sin(theta);
            original.X = ApproachZero(original.X, addX);
            original.Y = ApproachZero(original.Y, addY);

            // Once either axis of a diagonal movement reaches 0, all movement stops, even if the
            // other axis still has speed. A movement along one axis slows to 0 on that axis.
            if (bothAxesMoving && (original.X == 0 || original.Y == 0))
            {
                original = new Point(0, 0);
            }

            return original;
        }
        #endregion

        #region Serialization
        public virtual object GenerateData()
        {

            // A snapshot of the five values the setters manage; the scaled-size and
            // scaled-position properties are not stored because they follow from Scale, X and Y.
            return new ManipulableControlData() { Scale = Scale, Angle = Angle, X = X, Y = Y, Z = Z };
        }

        public virtual void InitializeFromData(object dataobj)
        {
            // Unboxing throws if the object is not a ManipulableControlData.
            ManipulableControlData data = (ManipulableControlData)dataobj;
            // Scale goes first; if the control has not been laid out yet, ActualHeight is 0 and
            // the stored scale is applied without the size check.
            Scale = data.Scale;
            Angle = data.Angle;
            X = data.X;
            Y = data.Y;
            Z = data.Z;
        }
        #endregion
        #region IVirtualizable Interface
        /// <summary>
        /// The base versions only set the flag read by IsVirtualized; derived classes can override
        /// them to do more.
        /// </summary>
        public virtual void Virtualize()
        {
            _virtualized = true;
        }

        public virtual void UnVirtualize()
        {
            _virtualized = false;
        }

        public bool IsVirtualized()
        {
            return _virtualized;
        }
        #endregion
    }
}
