using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace WinHost.CSharp
{
	/// <summary>
	///  Represents a container that clips its content and animates the display of the
	///  container's child.
	///  
	///  This is an internal class.  External classes should not reference this directly.
	/// </summary>
	[ContentProperty("Child")]
	public sealed class MenuAnimator : Decorator, IDisposable
	{
		/// <summary>
		/// This value is in milliseconds. It is used when the app setting is missing, unreadable or
		/// not a number.
		/// </summary>
		internal static double DefaultAutoHideMenuLeaveCloseDelay = 500; // ms
		internal static double AutoHideMenuLeaveCloseDelay;

		#region Dependency properties

		/// <summary>
		///  Gets or sets a value that indicates whether animation is used when the content in the
		///  <see cref="MenuAnimator"/> is displayed.
		/// 
		///  <see cref="OpacityAnimation"/> is a dependency property. The identifier for the
		///  <see cref="OpacityAnimation"/> property is
		///  <see cref="MenuAnimator.OpacityAnimationProperty"/>.
		///
		///  This is an internal method. Methods outside of this class should not depend on
		///  or use it.
		/// </summary>
		public static readonly DependencyProperty OpacityAnimationProperty =
			DependencyProperty.Register(
				"OpacityAnimation",
				typeof(bool),
				typeof(MenuAnimator),
				new UIPropertyMetadata(true));

		/// <summary>
		///  Gets or sets a value that indicates whether the content in the <see cref="MenuAnimator"/>
		///  is expanded. If set to <c>true</c>, the content is visible. If set to <c>false</c>,
		///  only the height of the region defined by the <see cref="CollapsedHeight"/> property
		///  displays.
		/// 
		///  <see cref="IsExpanded"/> is a dependency property. The identifier for the
		///  <see cref="IsExpanded"/> property is <see cref="MenuAnimator.IsExpandedProperty"/>.
		///
		///  This is an internal method. Methods outside of this class should not depend on
		///  or use it.
		/// </summary>
		public static readonly DependencyProperty IsExpandedProperty =
			DependencyProperty.Register(
				"IsExpanded",
				typeof(bool),
				typeof(MenuAnimator),
				new PropertyMetadata(true, IsExpandedChanged));

		/// <summary>
		///  Gets or sets a <see cref="DoubleAnimation"/> that describes the height animation.
		///  This can be used to customize the animation; for example you can animate the height
		///  differently then when the content is opened or closed.  The From, To and
		///  AnimationClock properties of the <see cref="DoubleAnimation"/> do not have to be set.
		/// 
		///  <see cref="HeightAnimation"/> is a dependency property. The identifier for the
		///  <see cref="HeightAnimation"/> property is
		///  <see cref="MenuAnimator.HeightAnimationProperty"/>.
		///
		///  This is an internal method. Methods outside of this class should not depend on
		///  or use it.
		/// </summary>
		public static readonly DependencyProperty HeightAnimationProperty =
			DependencyProperty.Register(
				"HeightAnimation",
				typeof(DoubleAnimation),
				typeof(MenuAnimator),
				new UIPropertyMetadata((PropertyChangedCallback)null));

		/// <summary>
		///  Gets or sets the length of time that the showing animation takes.
		/// 
		///  <see cref="ShowDuration"/> is a dependency property. The identifier for the
		///  <see cref="ShowDuration"/> property is
		///  <see cref="MenuAnimator.ShowDurationProperty"/>.
		///
		///  This is an internal method. Methods outside of this class should not depend on
		///  or use it.
		/// </summary>
		public static readonly DependencyProperty ShowDurationProperty =
			DependencyProperty.Register(
				"ShowDuration",
				typeof(Duration),
				typeof(MenuAnimator) ,
				new UIPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(400))));

		/// <summary>
		///  Gets or sets the length of time that the hiding animation takes.
		/// 
		///  <see cref="HideDuration"/> is a dependency property. The identifier for the
		///  <see cref="HideDuration"/> property is
		///  <see cref="MenuAnimator.HideDurationProperty"/>.
		///
		///  This is an internal method. Methods outside of this class should not depend on
		///  or use it.
		/// </summary>
		public static readonly DependencyProperty HideDurationProperty =
			DependencyProperty.Register(
				"HideDuration",
				typeof(Duration),
				typeof(MenuAnimator) ,
				new UIPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(400))));

		/// <summary>
		/// <para> Gets or sets the length of time that an animation takes.  <see cref="Duration"/>
		///  is obsolete.  Instead, the <see cref="MenuAnimator"/> uses the <see cref="ShowDuration"/>
		///  and <see cref="HideDuration"/> properties.
		///  </para>
		/// 
		///  <para> The identifier for the Duration property is
		///  <see cref="MenuAnimator.DurationProperty"/>.
		///  </para>
		///
		///  <para> This is an internal method. Methods outside of this class should not depend on
		///  or use it.</para>
		/// </summary>
		public static readonly DependencyProperty DurationProperty =
			DependencyProperty.Register(
				"Duration",
				typeof(Duration),
				typeof(MenuAnimator) ,
				new UIPropertyMetadata(new Duration(TimeSpan.FromMilliseconds(400))));

		/// <summary>
		/// Gets or sets the y coordinate, in device independent pixels, by which to offset the contents
		/// of the <see cref="MenuAnimator"/> when the content is collapsed.
		/// 
		/// <see cref="YOffset"/> is a dependency property. The identifier for the
		///  <see cref="YOffset"/> property is
		///  <see cref="MenuAnimator.YOffsetProperty"/>.
		///
		///  This is an internal method. Methods outside of this class should not depend on
		///  or use it.
		/// </summary>
		public static readonly DependencyProperty YOffsetProperty =
			DependencyProperty.Register(
				"YOffset",
				typeof(double),
				typeof(MenuAnimator),
				new FrameworkPropertyMetadata(
					(double)0,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
					FrameworkPropertyMetadataOptions.AffectsArrange |
					FrameworkPropertyMetadataOptions.AffectsRender
				)
			);

		/// <summary>
		///  Gets or sets the height, in device independent pixels, to display when the content
		///  is collapsed.  If Visibility is collapsed, <see cref="MenuAnimator"/> also collapses.
		/// 
		///  <see cref="CollapsedHeight"/> is a dependency property. The identifier for the
		///  <see cref="CollapsedHeight"/> property is
		///  <see cref="MenuAnimator.CollapsedHeightProperty"/>.
		///
		///  This is an internal method. Methods outside of this class should not depend on
		///  or use it.
		/// </summary>
		public static readonly DependencyProperty CollapsedHeightProperty =
			DependencyProperty.Register(
				"CollapsedHeight",
				typeof(double),
				typeof(MenuAnimator),
				new FrameworkPropertyMetadata(
					(double)0,
					FrameworkPropertyMetadataOptions.AffectsMeasure |
					FrameworkPropertyMetadataOptions.AffectsArrange |
					FrameworkPropertyMetadataOptions.AffectsRender,
					new PropertyChangedCallback(OnCollapsedHeightChanged)
				)
		);

		#endregion

		/// <summary>
		/// This runs once per process, so a change to the config file takes effect only after a
		/// restart. For example, "750" gives a 750 ms delay.
		/// </summary>
		static MenuAnimator() {
			try {
				string leaveCloseDelaySetting = System.Configuration.ConfigurationManager.AppSettings["AutoHideMenuLeaveCloseDelay"];
				// TryParse writes 0 to the field when it fails, so the fallback assignment is
				// needed to avoid a zero delay.
				if (leaveCloseDelaySetting == null || !(double.TryParse(leaveCloseDelaySetting, out AutoHideMenuLeaveCloseDelay))) {
					AutoHideMenuLeaveCloseDelay = MenuAnimator.DefaultAutoHideMenuLeaveCloseDelay;
				}
			} catch (System.Configuration.ConfigurationErrorsException) {
				AutoHideMenuLeaveCloseDelay = MenuAnimator.DefaultAutoHideMenuLeaveCloseDelay;
			}
		}

		public MenuAnimator() {
			// To prevent the child from displaying outside the part of the
			// MenuAnimator that is expanded. This also allows the child to
			// slide into view when the immediate child of MenuAnimator is
			// displayed, not the actual child control itself.
			this.ClipToBounds = true;
		}

		// Fields

		/// <summary>
		///  A <see cref="MenuAutoHideStrip"/> that restores the
		///  <see cref="MenuAnimator"/> when the user clicks the pin button.
		/// </summary>
		private MenuAutoHideStrip m_autoHideStrip;

		/// <summary>
		///  A timer to collapse the menu when the user moves the mouse away too much.
		/// </summary>
		private Timer mouseTimer;

		#region Public Properties


		/// <summary>
		///  A <see cref="MenuAutoHideStrip" /> that restores the
		///  <see cref="MenuAnimator" /> to a docked window frame when the user clicks
		///  on the pin button.
		///  
		/// This is an internal class.  Outside classes should not refer to it.
		/// </summary>
		public MenuAutoHideStrip AutoHideStrip {
			get {
				return m_autoHideStrip;
			}
			set {
				// Drop the old strip's back-link first, so that strip no longer expands or
				// disposes this animator.
				if (m_autoHideStrip != null) {
					// Remove the link back from the previous strip.
					m_autoHideStrip.MenuAnimator = null;
				}

				m_autoHideStrip = value;

				if (m_autoHideStrip != null) {
					// Establish the link back.  m_autoHideStrip is a MenuAutoHideStrip
					// object type, so it has a MenuAnimator property.
					m_autoHideStrip.MenuAnimator = this;
				}
			}
		}

		/// <summary>
		/// Gets or sets a value that indicates whether animation is used when the content in the
		/// <see cref="MenuAnimator"/> is displayed.
		/// </summary>
		/// <seealso cref="OpacityAnimationProperty"/>
		public bool OpacityAnimation {
			get { return (bool)GetValue(OpacityAnimationProperty); }
			set { SetValue(OpacityAnimationProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value that indicates whether the content in the <see cref="MenuAnimator"/>
		/// is expanded. If set to <c>true</c>, the content is visible. If set to <c>false</c>,
		/// only the height of the region defined by the <see cref="CollapsedHeight"/> property
		/// displays.
		/// </summary>
		public bool IsExpanded {
			get { return (bool)GetValue(IsExpandedProperty); }
			set { SetValue(IsExpandedProperty, value); }
		}

		/// <summary>
		///  Decide when the menu expand/collapse state changes.
		/// 
		///  See also: <see cref="IsExpanded" />.
		/// </summary>
		public static void IsExpandedChanged(DependencyObject element, DependencyPropertyChangedEventArgs e) {
			MenuAnimator self = element as MenuAnimator;
			if (self != null) {
				// WPF calls this only when the value actually changes, so setting IsExpanded to
				// its current value starts nothing.
				self.DoAnimate((bool)e.NewValue);
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="DoubleAnimation"/> that describes the height animation.
		/// This can be used to customize the animation; for example you can animate the height
		/// differently then when the content is opened or closed.  The <see cref="DoubleAnimation.From"/>,
		/// <see cref="DoubleAnimation.To"/> and AnimationClock properties of
		/// the <see cref="DoubleAnimation"/> do not have to be set.
		/// </summary>
		public DoubleAnimation HeightAnimation {
			get { return (DoubleAnimation)GetValue(HeightAnimationProperty); }
			set { SetValue(HeightAnimationProperty, value); }
		}

		/// <summary>
		/// Gets or sets a time length of the showing animation.
		/// </summary>
		public Duration ShowDuration {
			get { return (Duration)GetValue(ShowDurationProperty); }
			set { SetValue(ShowDurationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the time length of the hiding animation.
		/// </summary>
		public Duration HideDuration {
			get { return (Duration)GetValue(HideDurationProperty); }
			set { SetValue(HideDurationProperty, value); }
		}

		/// <summary>
		/// Gets or sets the y coordinate, in device independent pixels, by which to offset the contents
		/// of the <see cref="MenuAnimator"/> when the content is collapsed.
		/// </summary>
		/// <seealso cref="YOffsetProperty"/>
		public double YOffset {
			get { return (double)GetValue(YOffsetProperty); }
			set { SetValue(YOffsetProperty, value); }
		}

		/// <summary>
		/// Gets or sets the height, in device independent pixels, to display when the content
		/// is collapsed.  If Visibility is collapsed, <see cref="MenuAnimator"/> also collapses.
		/// </summary>
		/// <seealso cref="CollapsedHeightProperty"/>
		public double CollapsedHeight {
			get { return (double)GetValue(CollapsedHeightProperty); }
			set { SetValue(CollapsedHeightProperty, value); }
		}

		/// <summary>
		/// Called when <see cref="CollapsedHeight"/> changes. Does nothing.
		/// </summary>
		public static void OnCollapsedHeightChanged(DependencyObject element,
							DependencyPropertyChangedEventArgs e) {
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// <para>The current <see cref="DoubleAnimation"/> that is running, or <c>null</c> if no animation
		/// is running.</para>
		/// 
		/// <para>This is an internal method. Methods outside of this class should not depend on
		///  or use it.</para>
		/// </summary>
		public DoubleAnimation CurrentAnimation {
			get;
			set;
		}

		/// <summary>
		/// This runs on the UI thread after the delay. Disposal may have happened in between, and
		/// IsMouseOver is checked again because the pointer may have returned.
		/// </summary>
		public void CollapseBecauseMouseLeft() {
			if (disposed) {
				return;
			}
			if (IsMouseOver) {
				// The mouse is back over the menu. Do nothing.
			} else {
				IsExpanded = false;
			}
		}

		protected override void OnMouseLeave(MouseEventArgs e) {
			// A collapse timer is only started when the menu is open, no animation is running,
			// keyboard focus is not inside, and no timer is already pending. So there is at most
			// one at a time.
			if (IsExpanded && CurrentAnimation == null && !IsKeyboardFocusWithin && mouseTimer == null) {
				// Collapse the menu if the user hasn't shown any
				// interest in using it.
				mouseTimer = new Timer {
					AutoReset = false,
					Interval = AutoHideMenuLeaveCloseDelay
				};
				// System.Timers.Timer raises Elapsed on a pool thread, so the collapse is
				// marshalled to the dispatcher, and the field is only touched there, as by the
				// mouse leave and Dispose. AutoReset is false, so it fires only once.
				mouseTimer.Elapsed += (object sender, ElapsedEventArgs args) => {
					Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
						if (mouseTimer != null) {
							mouseTimer.Stop();
						}
						// Clearing the field lets a later mouse leave start a fresh timer.
						mouseTimer = null;
						CollapseBecauseMouseLeft();
					}));
				};
				mouseTimer.Start();
			} else if ((mouseTimer != null) && (mouseTimer.Enabled)) {
				// The user has gone out of the menu's expanded area and
				// still doesn't seem interested. We'll make him wait even
				// longer before we collapse it.
				mouseTimer.Interval = AutoHideMenuLeaveCloseDelay;
			}
			base.OnMouseLeave(e);
		}
		#endregion // Public Methods

		#region Private Methods
		private void DoAnimate(bool expanded) {
			if (this.Child != null) {
				if (this.YOffset > 0.0) {
					this.YOffset = 0.0;
				}
				if (-this.YOffset > Child.DesiredSize.Height) {
					this.YOffset = -Child.DesiredSize.Height;
				}
				// Only this assignment takes effect. Collapsed moves the child up by its full
				// height, so a 24-pixel menu gets YOffset -24 and slides out of the clipped area.
				this.YOffset = expanded ? 0 : -(Child.DesiredSize.Height);
			} else {
				this.YOffset = int.MinValue;
			}
		}
		#endregion // Private Methods

		#region Overridden Base Implementations

		/// <summary>
		/// Measures the desired size of the <see cref="MenuAnimator"/> for layout
		/// given a constraint size.
		/// </summary>
		/// <param name="constraint">The available size; <see cref="Double.PositiveInfinity"/> can be specified as a value to indicate that the element will size to whatever content is available.</param>
		/// <returns>The desired size of the element in device-independent pixels.</returns>
		protected override Size MeasureOverride(Size constraint) {
			UIElement child = this.Child;
			Size desiredSize;
			if (child == null) {
				return new Size(0, 0);
			} else {
				// The child is measured with unlimited height, so its DesiredSize is its full
				// natural height however much of it shows.
				child.Measure(new Size(constraint.Width, double.PositiveInfinity));
				desiredSize = new Size(child.DesiredSize.Width, child.DesiredSize.Height);
			}
			// When idle, a collapsed menu is CollapsedHeight tall. While animating, height is the
			// child's height plus YOffset, with CollapsedHeight as the floor. For example, 30 +
			// (-12) = 18, while 30 + (-30) with a floor of 4 gives 4.
			if (this.CurrentAnimation == null) {
				if (!this.IsExpanded) {
					desiredSize.Height = this.CollapsedHeight;
				}
			} else {
				desiredSize.Height = Math.Max(desiredSize.Height + this.YOffset, this.CollapsedHeight);
			}
			return desiredSize;
		}

		/// <summary>
		/// Arranges the content of the <see cref="MenuAnimator"/>.
		/// </summary>
		/// <param name="arrangeSize">The computed size that is used to arrange the content.</param>
		/// <returns>The size that is used to arrange this element.</returns>
		protected override Size ArrangeOverride(Size arrangeSize) {
			UIElement child = this.Child;
			if (child == null) {
				return arrangeSize;
			}

			// When collapsed, the child is not arranged again and keeps its last placement. Only
			// CollapsedHeight is reported.
			if ( !this.IsExpanded) {
				return new Size(arrangeSize.Width, this.CollapsedHeight);
			}
			Size arranged = new Size(arrangeSize.Width, child.DesiredSize.Height);
			Point offset = new Point(0, this.YOffset);
			child.Arrange(new Rect(offset, arranged));
			// The visible height is the child's height plus the negative offset, never less than
			// 0. For example, 30 + (-40) is reported as 0.
			double height = child.DesiredSize.Height + this.YOffset;
			if (height < 0) {
				height = 0;
			}
			arranged.Height = height;
			return arranged;
		}
		#endregion // Overridden Base Implementations

		#region IDisposable Members

		// Flag

		/// <summary>
		///  Whether this object has already been disposed.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Called from the outside (maybe through using()).
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Usually called from XAMLs or other .NET code when the container is shutting down, so things are not happening in
		/// any particular order, and the container may dispose when children are still open.
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing) {
			if (!this.disposed) {
				if (disposing) {
					// The flag is set before the strip is disposed. The strip disposes this
					// animator in turn, and that call returns at once instead of looping.
					disposed = true;
					if (mouseTimer != null) {
						mouseTimer.Stop();
						// An Elapsed callback may already be queued. CollapseBecauseMouseLeft
						// checks the flag for that case.
						mouseTimer.Dispose();
						mouseTimer = null;
					}
					if (m_autoHideStrip != null) {
						m_autoHideStrip.Dispose();
						m_autoHideStrip = null;
					}
				}
			}
		}
		#endregion
	}
}
