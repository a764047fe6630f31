/*
 * Holds the app-wide screen orientation setting and a static handle to the application. Two flags
 * combine into one of four orientations; they are loaded from the database at start and reloaded
 * by NeoActivity on each resume. ChangeOrientation applies that choice to an activity when it is
 * created. GetContext gives code without an activity access to the application context once
 * OnCreate has set the instance.
 */
using System;
using Android.App;
using Android.Content;
using Android.Database.Sqlite;
using Android.Runtime;
using DraviNor.Model;

namespace DraviNor.Droid
{
	[Application]
	public class NeoApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
	{
		public object RequestedOrientation { get; private set; }

		public static bool OrientationHorizontally { get; set; }

		public static bool OrientationReverse { get; set; }

		/// <summary>
		/// Maps the two flags: horizontal with reverse gives ReverseLandscape, horizontal alone
		/// gives Landscape, reverse alone gives ReversePortrait, and neither gives Portrait.
		/// </summary>
		public static Android.Content.PM.ScreenOrientation Orientation
		{
			get
			{
				if (OrientationHorizontally)
					return !OrientationReverse ? Android.Content.PM.ScreenOrientation.Landscape : Android.Content.PM.ScreenOrientation.ReverseLandscape;
				else
					return !OrientationReverse ? Android.Content.PM.ScreenOrientation.Portrait : Android.Content.PM.ScreenOrientation.ReversePortrait;
			}
		}

		public NeoApplication(IntPtr javaReference, JniHandleOwnership transfer) 
			: base(javaReference, transfer)
		{}

        public override void OnCreate()
        {
            base.OnCreate();

			// Set first so that GetApplication and GetContext work from here on. Before this point
			// GetApplication returns null and GetContext throws.
			Instance = this;

			OrientationHorizontally = Database.Instance.GetBoolParameter("orientation.horizontally", false);
			OrientationReverse = Database.Instance.GetBoolParameter("orientation.reverse", false);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
        }

		private static NeoApplication Instance = null;

		public static Android.App.Application GetApplication() => Instance;
        public static Context GetContext() => GetApplication().ApplicationContext;

        public void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState)
        {
			NeoApplication.ChangeOrientation(activity);
		}

        /// <summary>
        /// Applies the same mapping as Orientation, writing RequestedOrientation only when it
        /// differs from the current request.
        /// </summary>
        public static void ChangeOrientation(Activity activity)
        {
            if (OrientationHorizontally)
            {
                if (OrientationReverse)
                {
					if (activity.RequestedOrientation != Android.Content.PM.ScreenOrientation.ReverseLandscape)
						activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.ReverseLandscape;
                }
                else
                {
					if (activity.RequestedOrientation != Android.Content.PM.ScreenOrientation.Landscape)
						activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Landscape;
                }
            }
            else
            {
                if (OrientationReverse)
                {
					if (activity.RequestedOrientation != Android.Content.PM.ScreenOrientation.ReversePortrait)
						activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.ReversePortrait;
                }
                else
                {
					if (activity.RequestedOrientation != Android.Content.PM.ScreenOrientation.Portrait)
						activity.RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
                }
            }
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
	}
}
