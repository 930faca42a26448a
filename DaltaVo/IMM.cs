/*
 * Shows or hides the soft keyboard for an activity.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Android.Widget;

namespace DaltaVo
{
    /// <summary>
    /// 软键盘
    /// </summary>
    public class IMM
    {
        public static void Open(Activity activity, EditText editText)
        {
            InputMethodManager imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // The Implicit flag requests the keyboard without forcing it.
            imm.ShowSoftInput(editText, ShowFlags.Implicit);
        }

        public static void Close(Activity activity)
        {
            InputMethodManager imm = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            // The decor view's window token is used, so hiding works whichever view has focus.
            imm.HideSoftInputFromWindow(activity.Window.DecorView.WindowToken, HideSoftInputFlags.None);
        }
    }
}
