/*
 * Launcher activity that first applies the orientation stored in the database and then starts
 * MainActivity. OnResume reads the two orientation flags into NeoApplication. When the requested
 * orientation differs, it only sets it. The startup task is started only on a resume where the
 * orientation already matches, and a later resume of the same instance finishes it instead.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using AndroidX.AppCompat.App;
using DraviNor.Model;

namespace DraviNor.Droid
{
	[Activity(Label = "DraviNor", Icon = "@drawable/g120_bez", MainLauncher = true, Theme = "@style/DraviNorTheme.Splash", NoHistory = false, ScreenOrientation = ScreenOrientation.Portrait)]
	public class SplashActivity : AppCompatActivity
	{
		static readonly string TAG = "X:" + typeof(SplashActivity).Name;
		/// <summary>
		/// Set once the startup task has been launched, so that returning to this instance finishes
		/// it rather than starting MainActivity again.
		/// </summary>
		bool isActivated;

		public override void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
		{
			base.OnCreate(savedInstanceState, persistentState);
			Log.Debug(TAG, "SplashActivity.OnCreate");
		}

		protected override void OnResume()
		{
			base.OnResume();

			NeoApplication.OrientationHorizontally = Database.Instance.GetBoolParameter("orientation.horizontally", false);
			NeoApplication.OrientationReverse = Database.Instance.GetBoolParameter("orientation.reverse", false);

			// Changing RequestedOrientation is all this branch does. Startup waits until a resume
			// sees the matching orientation.
			if (RequestedOrientation == NeoApplication.Orientation) {
				if (!isActivated) {
					var task = new Task(() => SimulateStartup());
					task.Start();
					isActivated = true;
				} else {
					Finish();
				}
			} else {
				RequestedOrientation = NeoApplication.Orientation;
			}
		}

		async void SimulateStartup()
		{
			// Waits 100 ms before starting MainActivity. Because the method is async void, its
			// caller never observes completion or errors.
			await Task.Delay(100);
			StartActivity(new Intent(Application.Context, typeof(MainActivity)));
		}
	}
}
