/*
 * Shows one alarm-panel input as a button whose inner icon follows the input's reported state, and
 * turns a double tap into a lock command for that input. The constructor adds a hidden icon, and
 * OnStatus picks its drawable on the UI thread, showing it once the model contains the input.
 * OnClick times taps through lastClickTime, which comes from the base class. Only a second tap
 * within 300 ms builds a per-input mask and passes it to Con.LockInputs. Both methods treat an
 * input as reachable only when the last config puts it in a zone the user's access covers.
 */
using System;
using System.Text;
using Android.Content;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class InputWidget : ButtonWidget
    {
        /// <summary>
        /// Inner status icon. It stays hidden until OnStatus sees a model that contains this input,
        /// so no state shows before the first status arrives.
        /// </summary>
        private readonly ImageView image;

        public override string TypeName => Resources.GetString(Resource.String.WidgetTypeInput);

        /// <summary>
        /// A single triple of drawable ids: the blue, white and yellow variants of the input icon.
        /// </summary>
        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (Resource.Drawable.in_blue,  Resource.Drawable.in_white,  Resource.Drawable.in_yellow),
        };


        public InputWidget(Context context, MenuItem item) : base(context, item)
        {
            var imageParams = new FrameLayout.LayoutParams(ImageInnerSizeSmall, ImageInnerSizeSmall);
            imageParams.Gravity = Android.Views.GravityFlags.Center;
            image = new ImageView(this.Context)
            {
                LayoutParameters = imageParams,
                Visibility = Android.Views.ViewStates.Invisible
            };
            image.SetBackgroundResource(Resource.Drawable.in_offwhite);
            AddView(image);
        }

        protected override void OnClick()
        {
            if(Ctx is IWidgetMenu)
            {
                // Current wall-clock time in milliseconds, compared against the previous tap's
                // time.
                var currentT = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                // A second tap less than 300 ms after the first counts as a double tap. For
                // example, taps at 1000 and 1250 ms qualify, while taps at 1000 and 1400 ms do
                // not.
                if (currentT - lastClickTime < 300)
                {
                    // True when no config has arrived, or when none of the four zones holding this
                    // input is one the user may access. Such inputs are never locked.
                    var notInZone = Con.LastConfig == null || !((Con.LastConfig.Zone1Inputs[Item.InputNo] && Con.Access.IsZone1) || (Con.LastConfig.Zone2Inputs[Item.InputNo] && Con.Access.IsZone2) || (Con.LastConfig.Zone3Inputs[Item.InputNo] && Con.Access.IsZone3) || (Con.LastConfig.Zone4Inputs[Item.InputNo] && Con.Access.IsZone4));
                    var canLock = Con != null && Con.Access.CanLockInputs;
                    // lock input
                    if (Item.AllowLock && !notInZone && canLock)
                    {
                        var is64 = Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64;
                        var sb = new StringBuilder();
                        // Inserts 64 or 32 copies of "x", depending on the remote device type, so
                        // only the chosen input's position carries a value.
                        sb.Insert(0, "x", is64 ? 64 : 32);
                        // Without a last status the current state is unknown, so no command is
                        // sent.
                        if (Con.LastStatus != null)
                        {
                            // State 4 is the one OnStatus draws as locked, so a locked input gets
                            // '0' and any other state gets '1'. For example, locked input 3 on a
                            // 32-wide mask sends "xxx0" followed by 28 "x".
                            if (Con.LastStatus.Inputs[Item.InputNo].State == 4)
                            {
                                sb[Item.InputNo] = '0';
                            }
                            else
                            {
                                sb[Item.InputNo] = '1';
                            }
                            Con.LockInputs(sb.ToString());
                        }


                    }
                    // Clearing the time means a third quick tap starts a new pair and does not
                    // fire again.
                    lastClickTime = 0;
                    return;
                }
                // A first tap, or one that comes too late, only records its time for the next
                // comparison.
                lastClickTime = currentT;
            }
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            Activity.RunOnUiThread(() =>
            {
                // An input number beyond the model's count hides the icon, so a stale state is
                // never left showing.
                if(model.Inputs.Count > Item.InputNo)
                {
                    // This is the same zone test as in OnClick: with no config, or no accessible
                    // zone, the icon is grey whatever the input's state.
                    if (Con.LastConfig == null || (!((Con.LastConfig.Zone1Inputs[Item.InputNo] && Con.Access.IsZone1) || (Con.LastConfig.Zone2Inputs[Item.InputNo] && Con.Access.IsZone2) || (Con.LastConfig.Zone3Inputs[Item.InputNo] && Con.Access.IsZone3) ||
                                                ( Con.LastConfig.Zone4Inputs[Item.InputNo] && Con.Access.IsZone4))))
                    {
                        image.SetBackgroundResource(Resource.Drawable.in_grey);
                    }
                    else
                    {
                        // Several states share a drawable: 0, 6 and 8 are off-white; 1, 7 and 9
                        // are short; 5 and 10 are tamper. Any unlisted value falls back to grey.
                        switch (model.Inputs[Item.InputNo].State)
                        {
                            case 0:
                                image.SetBackgroundResource(Resource.Drawable.in_offwhite);
                                break;
                            case 1:
                                image.SetBackgroundResource(Resource.Drawable.in_short);
                                break;
                            case 2:
                                image.SetBackgroundResource(Resource.Drawable.in_restore);
                                break;
                            case 3:
                                image.SetBackgroundResource(Resource.Drawable.in_grey);
                                break;
                            case 4:
                                image.SetBackgroundResource(Resource.Drawable.in_locked);
                                break;
                            case 5:
                                image.SetBackgroundResource(Resource.Drawable.in_tamper);
                                break;
                            case 6:
                                image.SetBackgroundResource(Resource.Drawable.in_offwhite);
                                break;
                            case 7:
                                image.SetBackgroundResource(Resource.Drawable.in_short);
                                break;
                            case 8:
                                image.SetBackgroundResource(Resource.Drawable.in_offwhite);
                                break;
                            case 9:
                                image.SetBackgroundResource(Resource.Drawable.in_short);
                                break;
                            case 10:
                                image.SetBackgroundResource(Resource.Drawable.in_tamper);
                                break;
                            case 11:
                                image.SetBackgroundResource(Resource.Drawable.in_grey);
                                break;
                            default:
                                image.SetBackgroundResource(Resource.Drawable.in_grey);
                                break;

                        }

                    }
                    image.Visibility = Android.Views.ViewStates.Visible;
                }
                else
                {
                    image.Visibility = Android.Views.ViewStates.Invisible;
                }
            });
        }
    }
}
