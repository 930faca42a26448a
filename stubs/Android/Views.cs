// Stands in for Mono.Android's views and widgets (Android.Views, Android.Widget, Android.Webkit,
// Android.Text): a tree of view objects holding the state the app sets and reads; nothing is drawn,
// the screen console in Phone.cs lists them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.OS;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public IEnumerable<char> Text { get; internal set; }
        public int Start { get; internal set; }
        public int BeforeCount { get; internal set; }
        public int AfterCount { get; internal set; }
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    [Flags]
    public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80 }

    public class View : Java.Lang.Object
    {
        internal ViewGroup parent;
        internal string typeName;
        internal string TypeName { get => typeName ?? GetType().Name; set => typeName = value; }

        public View(Context context)
        {
            Context = context;
        }

        internal View()
        {
        }

        public Context Context { get; internal set; }
        /// <summary>
        /// Id starts at 0 here, while Android views start at NO_ID (-1), so FindViewById(0) can
        /// return a view whose id was never set; Android returns null.
        /// </summary>
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public bool IsFocused => (Context as Activity)?.focus == this;
        public bool HasFocus => (Context as Activity)?.focus?.Within(this) == true;
        public IBinder WindowToken => Phone.Token;
        public event EventHandler Click;
        public event EventHandler<FocusChangeEventArgs> FocusChange;
        internal bool Clickable => Click != null;

        /// <summary>Focus is per screen (activity): the view that had it is told first.</summary>
        public bool RequestFocus()
        {
            // Any view whose Context is an Activity takes focus here, whatever its visibility or
            // focusability; Android returns false for views that cannot take focus.
            var screen = Context as Activity;
            var old = screen?.focus;
            if (screen != null && old != this)
            {
                screen.focus = this;
                old?.RaiseFocus(false);
                RaiseFocus(true);
            }
            return screen != null;
        }

        public void ClearFocus()
        {
            if (IsFocused)
            {
                ((Activity)Context).focus = null;
                RaiseFocus(false);
            }
        }

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public virtual View FindViewById(int id) => Id == id ? this : null;

        public virtual void SetBackgroundColor(Color color)
        {
        }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        internal void RaiseFocus(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs { HasFocus = hasFocus });

        internal bool Within(View ancestor)
        {
            for (var v = this; v != null; v = v.parent)
            {
                if (v == ancestor)
                {
                    return true;
                }
            }
            return false;
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public bool HasFocus { get; internal set; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> children = new List<View>();

        public int ChildCount => children.Count;

        public virtual void AddView(View child)
        {
            // Android throws IllegalStateException when the child already has a parent; here the
            // child is moved and also stays in the old parent's list.
            child.parent = this;
            children.Add(child);
        }

        /// <summary>
        /// Children keep their parent field here, whereas Android detaches them.
        /// </summary>
        public virtual void RemoveAllViews() => children.Clear();

        public override View FindViewById(int id) => Id == id ? this : children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public int Width;
            public int Height;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;

        LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Phone.Inflate(resource, context);
            // With attachToRoot false the root is ignored here; Android still uses it to make
            // layout parameters for the inflated view.
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }
    }

    public class Window : Java.Lang.Object
    {
        internal readonly ViewGroup Decor;

        internal Window(Context context)
        {
            Decor = new ViewGroup { Context = context };
        }

        public View DecorView => Decor;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    public class Display : Java.Lang.Object
    {
        internal Display()
        {
        }

        public void GetMetrics(DisplayMetrics outMetrics) => Phone.Metrics(outMetrics);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        Java.Lang.ICharSequence TitleFormatted { get; }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager()
        {
        }

        public bool ShowSoftInput(View view, ShowFlags flags) => Phone.Keyboard(true);
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => Phone.Keyboard(false);
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        string text = "";

        public event EventHandler<TextChangedEventArgs> TextChanged;
        /// <summary>
        /// Counts newline-separated pieces, so empty text gives 1; Android counts laid-out lines,
        /// wrapping included, and gives 0 before layout.
        /// </summary>
        public int LineCount => text.Split('\n').Length;
        /// <summary>
        /// Holds only what SetHeight last set (0 before that); Android's Height is the measured
        /// height after layout.
        /// </summary>
        public int Height { get; private set; }

        public string Text
        {
            get => text;
            set
            {
                var before = text.Length;
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs { Text = text, BeforeCount = before, AfterCount = text.Length });
            }
        }

        public void SetHeight(int pixels) => Height = pixels;

        /// <summary>
        /// Ignored here, like SetBackgroundColor; Android applies the color.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }
    }

    public class EditText : TextView
    {
    }

    public class Button : TextView
    {
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked != value)
                {
                    isChecked = value;
                    Changed();
                    CheckedChange?.Invoke(this, new CheckedChangeEventArgs { IsChecked = value });
                }
            }
        }

        public virtual void Toggle() => Checked = !Checked;

        internal virtual void Changed()
        {
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public bool IsChecked { get; internal set; }
        }
    }

    public class RadioButton : CompoundButton
    {
        public override void Toggle()
        {
            if (!Checked)
            {
                Checked = true;
            }
        }

        internal override void Changed()
        {
            // Every RadioButton sibling is unchecked, whatever the parent type; in Android only a
            // RadioGroup makes its radio buttons exclusive.
            if (Checked && parent != null)
            {
                foreach (var other in parent.children.OfType<RadioButton>().Where(r => r != this))
                {
                    other.Checked = false;
                }
            }
        }
    }

    public class ToggleButton : CompoundButton
    {
    }

    public class ImageView : View
    {
        internal string Image;

        public void SetImageResource(int resId) => Image = Phone.NameOf("Drawable", resId) ?? resId.ToString();
    }

    public class ImageButton : ImageView
    {
    }

    public class LinearLayout : ViewGroup
    {
    }

    public class RadioGroup : LinearLayout
    {
    }

    public class GridLayout : ViewGroup
    {
    }

    public class RelativeLayout : ViewGroup
    {
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>Materialises one row per item (GetView) when the adapter is set or changes.</summary>
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter adapter;

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public BaseAdapter Adapter
        {
            get => adapter;
            set
            {
                adapter?.views.Remove(this);
                adapter = value;
                adapter?.views.Add(this);
                Refresh();
            }
        }

        internal void Refresh()
        {
            RemoveAllViews();
            for (int i = 0; adapter != null && i < adapter.Count; i++)
            {
                // Every row is built at once with a null convertView; Android's ListView and
                // GridView build only visible rows and pass recycled views.
                AddView(adapter.GetView(i, null, this));
            }
        }

        internal void PerformItemClick(int position) =>
            ItemClick?.Invoke(this, new ItemClickEventArgs { Parent = this, View = children[position], Position = position, Id = adapter.GetItemId(position) });

        public class ItemClickEventArgs : EventArgs
        {
            public AdapterView Parent { get; internal set; }
            public View View { get; internal set; }
            public int Position { get; internal set; }
            public long Id { get; internal set; }
        }
    }

    public class ListView : AdapterView
    {
    }

    public class GridView : AdapterView
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal readonly List<AdapterView> views = new List<AdapterView>();

        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged()
        {
            foreach (var view in views.ToArray())
            {
                Phone.RunOnUiThread(view.Refresh, Phone.Session);
            }
        }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        readonly int session;

        Toast(string text, int session)
        {
            this.text = text;
            this.session = session;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) =>
            context == null ? throw new NullReferenceException() : new Toast(text, context.session);

        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
        {
        }

        public void Show() => Phone.Event("toast: " + text, session);
    }

    public class PopupMenu : Java.Lang.Object
    {
        internal readonly List<IMenuItem> Items = new List<IMenuItem>();

        public PopupMenu(Context context, View anchor)
        {
        }

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public event EventHandler<DismissEventArgs> DismissEvent;

        public void Inflate(int menuRes) => Items.AddRange(Phone.MenuItems(menuRes));
        public void Show() => Phone.Menu = this;

        public void Dismiss()
        {
            if (Phone.Menu == this)
            {
                Phone.Menu = null;
                DismissEvent?.Invoke(this, new DismissEventArgs { Menu = this });
            }
        }

        internal void Pick(IMenuItem item)
        {
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs { Handled = true, Item = item });
            Dismiss();
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public bool Handled { get; set; }
            public IMenuItem Item { get; internal set; }
        }

        public class DismissEventArgs : EventArgs
        {
            public PopupMenu Menu { get; internal set; }
        }
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    /// <summary>Loads nothing: keeps the URL and the JavaScript interfaces the page could call.</summary>
    public class WebView : View
    {
        internal readonly Dictionary<string, Java.Lang.Object> Interfaces = new Dictionary<string, Java.Lang.Object>();

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }

        /// <summary>
        /// The client is dropped, so ShouldOverrideUrlLoading is never called; Android consults it
        /// when a page navigates.
        /// </summary>
        public void SetWebViewClient(WebViewClient client)
        {
        }

        public virtual void LoadUrl(string url) => Url = url;
        public virtual void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName) => Interfaces[interfaceName] = obj;
    }
}
