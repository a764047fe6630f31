/*
 * Plays a video from a fixed remote address in a VideoView. The view is found in OnCreate, and
 * playback is set up and started in OnStart, so it starts again each time the activity becomes
 * visible; the completion and prepared callbacks do nothing.
 */
namespace DraviNor.Droid
{
    using Android.Content;
    using Android.App;
    using Android.OS;
    using Android.Widget;
    using Android.Views;
    using DraviNor.Model.Beans;
    using System;
    using System.Timers;
    using Android.Media;
    using Android.Net;

    [Activity(Label = "@string/information_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class VideoActivity : NeoActivity, MediaPlayer.IOnCompletionListener, MediaPlayer.IOnPreparedListener
    {
        VideoView videoView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.video);
            videoView = FindViewById<VideoView>(Resource.Id.video_view);
        }

        /// <summary>
        /// Parsed into a URI on each OnStart.
        /// </summary>
        string videoUrl = "https://sample-videos.com/video123/flv/240/big_buck_bunny_240p_1mb.flv";

        protected override void OnStart()
        {
            base.OnStart();
            Android.Net.Uri uri = Android.Net.Uri.Parse(videoUrl);
            videoView.SetVideoURI(uri);
            // The activity itself is registered as both listeners, which is why it implements the
            // two MediaPlayer interfaces.
            videoView.SetOnCompletionListener(this);
            videoView.SetOnPreparedListener(this);
            videoView.RequestFocus();
            videoView.Start();
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // This item id closes the activity; other items go to the base class.
            if (item.ItemId == 16908332)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
        protected override void OnClosed(Model.Site site, int reason)
        {
            base.OnClosed(site, reason);
            // A closed site connection also ends playback by finishing the activity.
            Finish();
        }
        public void OnCompletion(MediaPlayer mp)
        {
        }
        public void OnPrepared(MediaPlayer mp)
        {
        }
    }
}
