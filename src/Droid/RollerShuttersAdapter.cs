/*
 * Binds each roller shutter in a shared list to a row view and turns that row's buttons into
 * shutter commands on the site connection. GetView fills in the name, three preset values, a
 * position text or status message, a position image, direction arrows and a fault marker. It then
 * shows or hides the info block and the tilt controls. Every button handler sends SetRollerShutter
 * with the shutter number and an action code, reading the entry again at click time. The list
 * belongs to the activity, which changes its entries and calls NotifyDataSetChanged to redraw.
 */
using Android.Animation;
using Android.App;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using static Android.Animation.Animator;

namespace DraviNor.Droid
{
    public class RollerShuttersAdapter : BaseAdapter<RollerShutter>
    {
        /// <summary>
        /// This is the same list object the activity fills and updates. Nothing in this adapter
        /// adds or removes entries.
        /// </summary>
        List<RollerShutter> rollers;
        Activity context;

        public RollerShuttersAdapter(Activity context, List<RollerShutter> rollers)
        {
            this.context = context;
            this.rollers = rollers;
        }

        public override int Count
        {
            // Count reads the shared list live, so entries added by the activity appear after the
            // next NotifyDataSetChanged.
            get { return rollers.Count; }
        }

        public override RollerShutter this[int position]
        {
            get { return rollers[position]; }
        }

        public override long GetItemId(int position)
        {
            // The row position serves as the item id.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused as it is, so every field, visibility and listener below is
            // set again on each call, not only after inflating.
            var view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.roller_shutter_item, null);
            // The preset numbers are written even while the preset block is hidden, so they are
            // already current when ShowInfo turns on.
            view.FindViewById<TextView>(Resource.Id.item_name).Text = rollers[position].Name;
            view.FindViewById<TextView>(Resource.Id.item_preset1).Text = rollers[position].Preset1.ToString();
            view.FindViewById<TextView>(Resource.Id.item_preset2).Text = rollers[position].Preset2.ToString();
            view.FindViewById<TextView>(Resource.Id.item_preset3).Text = rollers[position].Preset3.ToString();

            var lrvalue = view.FindViewById<TextView>(Resource.Id.item_value);
            var lrpresets = view.FindViewById<LinearLayout>(Resource.Id.item_presets);
            // ShowInfo shows or hides the value text and the preset block together. Gone also
            // frees their space in the row.
            if (rollers[position].ShowInfo)
            {
                lrvalue.Visibility = ViewStates.Visible;
                lrpresets.Visibility = ViewStates.Visible;
            }
            else
            {
                lrvalue.Visibility = ViewStates.Gone;
                lrpresets.Visibility = ViewStates.Gone;
            }
            // This looks up the same item_value view as lrvalue, so hiding it above also hides the
            // value written here.
            var val = view.FindViewById<TextView>(Resource.Id.item_value);
            var txtval = view.FindViewById<TextView>(Resource.Id.item_value_txt);
            // Calibration takes precedence over the value. Otherwise a value of 0 or more is a
            // percentage (40 shows "40 %"), and a negative value is a status code.
            if (rollers[position].Calibration)
            {
                val.Text = "<<>>";
                // During calibration the value text shows a fixed marker instead of a percentage.
                txtval.Text = context.GetString(Resource.String.status_rs_calibration);
            }
            else if (rollers[position].Val >= 0)
            {
                val.Text = rollers[position].Val + " %";
                txtval.Text = "";
            }
            else
            {
                val.Text = "";
                txtval.Text = "";
                // Codes -21 to -30 each select a status string. Any other negative value leaves
                // both texts empty.
                switch (rollers[position].Val)
                {
                    case -21:
                        txtval.Text = context.GetString(Resource.String.status_rs_press_error);
                        break;
                    case -22:
                        txtval.Text = context.GetString(Resource.String.status_rs_want_push);
                        break;
                    case -23:
                        txtval.Text = context.GetString(Resource.String.status_rs_push_too_long);
                        break;
                    case -24:
                        txtval.Text = context.GetString(Resource.String.status_rs_calibration);
                        break;
                    case -25:
                        txtval.Text = context.GetString(Resource.String.status_rs_calibration_not_done);
                        break;
                    case -26:
                        txtval.Text = context.GetString(Resource.String.status_rs_push_btn_go_up);
                        break;
                    case -27:
                        txtval.Text = context.GetString(Resource.String.status_rs_push_btn_go_down);
                        break;
                    case -28:
                        txtval.Text = context.GetString(Resource.String.status_rs_wait_3_s);
                        break;
                    case -29:
                        txtval.Text = context.GetString(Resource.String.status_rs_lost_power);
                        break;
                    case -30:
                        txtval.Text = context.GetString(Resource.String.status_rs_unknown);
                        break;
                    default:
                        break;
                }
            }

            var img = view.FindViewById<ImageView>(Resource.Id.item_img);
            // The image is chosen in steps of ten from the value. For example, 100 shows roller5,
            // 50 shows roller55 (since 50 > 45) and 3 shows roller100. Every negative status code
            // also falls through to roller100.
            int imgId = Resource.Drawable.roller100;
            if (rollers[position].Val > 95)
            {
                imgId = Resource.Drawable.roller5;
            }
            else if (rollers[position].Val > 85)
            {
                imgId = Resource.Drawable.roller15;
            }
            else if (rollers[position].Val > 75)
            {
                imgId = Resource.Drawable.roller25;
            }
            else if (rollers[position].Val > 65)
            {
                imgId = Resource.Drawable.roller35;
            }
            else if (rollers[position].Val > 55)
            {
                imgId = Resource.Drawable.roller45;
            }
            else if (rollers[position].Val > 45)
            {
                imgId = Resource.Drawable.roller55;
            }
            else if (rollers[position].Val > 35)
            {
                imgId = Resource.Drawable.roller65;
            }
            else if (rollers[position].Val > 25)
            {
                imgId = Resource.Drawable.roller75;
            }
            else if (rollers[position].Val > 15)
            {
                imgId = Resource.Drawable.roller85;
            }
            else if (rollers[position].Val > 5)
            {
                imgId = Resource.Drawable.roller95;
            }
            else
            {
                imgId = Resource.Drawable.roller100;
            }
            // The image resource is set on every bind, so a recycled row never keeps the previous
            // shutter's image.
            img.SetImageResource(imgId);

            var imgUp = view.FindViewById<ImageView>(Resource.Id.item_img_going_up);
            // The direction flags change the arrow images, not their visibility.
            if (rollers[position].Up)
            {
                imgUp.SetImageResource(Resource.Mipmap.arrow_up);
            }
            else
            {
                imgUp.SetImageResource(Resource.Mipmap.arrow_up_off);
            }

            var imgDown = view.FindViewById<ImageView>(Resource.Id.item_img_going_down);
            if (rollers[position].Down)
            {
                imgDown.SetImageResource(Resource.Mipmap.arrow_up);
            }
            else
            {
                imgDown.SetImageResource(Resource.Mipmap.arrow_up_off);
            }

            var imgFail = view.FindViewById<ImageView>(Resource.Id.item_img_fail);
            // Invisible, unlike Gone, keeps the fault icon's space, so the row does not shift when
            // a fault clears.
            if (rollers[position].Fail)
            {
                imgFail.Visibility = ViewStates.Visible;
            }
            else
            {
                imgFail.Visibility = ViewStates.Invisible;
            }

            var btnUp = view.FindViewById<Button>(Resource.Id.item_btn_up);
            // Each handler captures position and reads rollers[position] only when clicked. It
            // therefore uses the entry at that row at click time, including values OnStatus has
            // changed since binding.
            btnUp.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        // With no connection instance the click does nothing, and any exception
                        // from the send is caught inside the handler, so it never reaches the UI.
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} up", rollers[position].No));
                            // The first argument is 0 for every button. The second is the action:
                            // 0 for up, 2 for stop and 1 for down, 3 with a preset value, and 4 or
                            // 5 with 30 for the tilt buttons. The shutter number is cast to byte,
                            // and the activity only assigns numbers below 32.
                            SiteConnection.Instance.SetRollerShutter(0, 0, (byte)rollers[position].No);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });
            var btnStop = view.FindViewById<Button>(Resource.Id.item_btn_stop);
            btnStop.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} stop", rollers[position].No));
                            SiteConnection.Instance.SetRollerShutter(0, 2, (byte)rollers[position].No);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });
            var btnDown = view.FindViewById<Button>(Resource.Id.item_btn_down);
            btnDown.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} down", rollers[position].No));
                            SiteConnection.Instance.SetRollerShutter(0, 1, (byte)rollers[position].No);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });
            var btnPreset1 = view.FindViewById<Button>(Resource.Id.item_preset1_btn);
            btnPreset1.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} set {1}", rollers[position].No, rollers[position].Preset1));
                            // A preset button sends action 3 with its stored preset value, so
                            // pressing preset 1 when Preset1 is 60 sends 3 and 60 for that
                            // shutter.
                            SiteConnection.Instance.SetRollerShutter(0, 3, (byte)rollers[position].No, rollers[position].Preset1);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });
            // Presets 2 and 3 follow the same pattern, each sending its own stored value.
            var btnPreset2 = view.FindViewById<Button>(Resource.Id.item_preset2_btn);
            btnPreset2.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} set {1}", rollers[position].No, rollers[position].Preset2));
                            SiteConnection.Instance.SetRollerShutter(0, 3, (byte)rollers[position].No, rollers[position].Preset2);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });
            var btnPreset3 = view.FindViewById<Button>(Resource.Id.item_preset3_btn);
            btnPreset3.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} set {1}", rollers[position].No, rollers[position].Preset3));
                            SiteConnection.Instance.SetRollerShutter(0, 3, (byte)rollers[position].No, rollers[position].Preset3);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });

            var lrasymetria = view.FindViewById<TextView>(Resource.Id.item_asymmetry);
            var btnang1 = view.FindViewById<Button>(Resource.Id.item_btn_ang1);
            var btnang2 = view.FindViewById<Button>(Resource.Id.item_btn_ang2);
            // The asymmetry label and both tilt buttons appear only for a type 1 shutter whose
            // value is exactly 100. For any other type or value they are removed from the layout.
            if (rollers[position].Type == 1 && rollers[position].Val == 100)
            {
                lrasymetria.Visibility = ViewStates.Visible; btnang1.Visibility = ViewStates.Visible; btnang2.Visibility = ViewStates.Visible;
            }
            else
            {
                // Visibility is set in both branches because a recycled row may still be showing
                // the tilt controls of another shutter.
                lrasymetria.Visibility = ViewStates.Gone; btnang1.Visibility = ViewStates.Gone; btnang2.Visibility = ViewStates.Gone;
            }

            btnang1.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} angle up", rollers[position].No));
                            // Tilt up sends action 4 with a fixed 30, and tilt down below sends 5
                            // with the same 30.
                            SiteConnection.Instance.SetRollerShutter(0, 4, (byte)rollers[position].No, 30);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });
            btnang2.SetOnClickListener(new LocalOnClickListener
            {
                HandleOnClick = new Action(() =>
                {
                    try
                    {
                        if (SiteConnection.Instance != null)
                        {
                            Console.WriteLine(String.Format("RollerShutter {0} angle down", rollers[position].No));
                            SiteConnection.Instance.SetRollerShutter(0, 5, (byte)rollers[position].No, 30);
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                })
            });

            return view;
        }
    }
}
