/*
 * Routes Android view clicks to a settable .NET delegate: OnClick just invokes HandleOnClick,
 * which must be assigned before the first click.
 */
using System;
using Android.Runtime;
using Android.Views;

namespace DraviNor.Droid
{
    public class LocalOnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        public void OnClick(View v)
        {
            HandleOnClick();
        }

        public Action HandleOnClick { get; set; }
    }
}
