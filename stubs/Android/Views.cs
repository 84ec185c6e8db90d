// Stand-in for Android's views and widgets (Android.Views, Android.Widget, Android.Graphics,
// Android.Media, Android.Support.*): views keep their state and raise their events; nothing is
// drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Util;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum WindowManagerFlags { KeepScreenOn = 128 }
    public enum WindowFeatures { NoTitle = 1 }
    public enum ScrollbarStyles { InsideOverlay = 0 }
    public enum Keycode { Back = 4 }
    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        /// <summary>
        /// The key code is dropped; only the action is kept.
        /// </summary>
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
        }

        public KeyEventActions Action { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        public View(IntPtr javaReference, JniHandleOwnership transfer) { }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        /// <summary>
        /// Each view starts at 400 by 100 pixels, where an Android view reports 0 until its first
        /// layout.
        /// </summary>
        public int Width { get; protected set; } = 400;
        public int Height { get; protected set; } = 100;
        public int PaddingLeft { get; set; }
        public int PaddingRight { get; set; }
        /// <summary>
        /// Always null, where a view attached to a window on Android returns that window's token.
        /// </summary>
        public IBinder WindowToken => null;
        public ScrollbarStyles ScrollBarStyle { get; set; }
        public bool ScrollbarFadingEnabled { get; set; }
        public bool VerticalScrollBarEnabled { get; set; }
        public bool HorizontalScrollBarEnabled { get; set; }
        public Color BackgroundColor { get; private set; }

        public event EventHandler Click;

        public bool PerformClick()
        {
            if (!Enabled || Click == null)
            {
                return false;
            }
            Click(this, EventArgs.Empty);
            return true;
        }

        public void SetBackgroundColor(Color color)
        {
            BackgroundColor = color;
        }

        /// <summary>
        /// Nothing is drawn: Invalidate does nothing and OnDraw is never called.
        /// </summary>
        public void Invalidate()
        {
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public T FindViewById<T>(int id) where T : View => FindViewById(id) as T;

        public virtual View FindViewById(int id) => Id == id ? this : null;

        public virtual IEnumerable<View> Descendants() => new[] { this };

        public interface IOnClickListener
        {
        }
    }

    public class ViewGroup : View
    {
        public readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context) { }

        public void AddView(View child)
        {
            Children.Add(child);
        }

        public override View FindViewById(int id) => Descendants().FirstOrDefault(v => v.Id == id);

        public override IEnumerable<View> Descendants() => new[] { this }.Concat(Children.SelectMany(c => c.Descendants()));
    }

    public class LayoutInflater
    {
        private readonly Context context;

        private LayoutInflater(Context context)
        {
            this.context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Inflater.Inflate(context, resource, attachToRoot ? root : null);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public class Menu : IMenu
    {
        public readonly List<IMenuItem> Items = new List<IMenuItem>();

        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);

        public class Item : IMenuItem
        {
            public int ItemId { get; set; }
            public string Title { get; set; }
            public bool IsVisible { get; set; } = true;

            public IMenuItem SetVisible(bool visible)
            {
                IsVisible = visible;
                return this;
            }
        }
    }

    public class MenuInflater
    {
        /// <summary>
        /// Only each item's id and title are read; other attributes of the menu resource, such as
        /// visibility, are ignored.
        /// </summary>
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var item in ResourceTable.Load("Menu", menuRes).Elements())
            {
                var id = item.Attribute(ResourceTable.AndroidNs + "id").Value;
                ((Menu)menu).Items.Add(new Menu.Item { ItemId = ResourceTable.Id("Id", id.Substring(id.IndexOf('/') + 1)), Title = ResourceTable.Text(item.Attribute(ResourceTable.AndroidNs + "title")?.Value) });
            }
        }
    }

    public class ContextThemeWrapper : Context
    {
        /// <summary>
        /// The theme is ignored.
        /// </summary>
        public ContextThemeWrapper(Context context, int themeResId)
        {
            BaseContext = context;
        }

        public Context BaseContext { get; }
    }

    public class Window
    {
        /// <summary>
        /// No view ever has focus here, and AddFlags does nothing.
        /// </summary>
        public View CurrentFocus => null;

        public void AddFlags(WindowManagerFlags flags)
        {
        }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public enum BufferType { Normal }

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context) { }

        public string Text { get; set; } = string.Empty;
        public Color TextColor { get; private set; }
        public Drawable RightDrawable { get; private set; }

        public void SetText(int resId) => Text = ResourceTable.String(resId);

        public void SetText(string text, BufferType type) => Text = text;

        public void SetTextColor(Color color) => TextColor = color;

        /// <summary>
        /// Only the right drawable is kept; the others are dropped.
        /// </summary>
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => RightDrawable = right;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context) { }

        public int ImageResource { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public AdapterView(Context context, IAttributeSet attrs) : base(context) { }

        public BaseAdapter Adapter { get; set; }

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>
        /// The row views the adapter makes now, one a position.
        /// </summary>
        public IEnumerable<View> Rows() => Enumerable.Range(0, Adapter?.Count ?? 0).Select(i => Adapter.GetView(i, null, this));

        /// <summary>
        /// Unlike Android's performItemClick, this also raises ItemSelected for the same position;
        /// the result is still whether an ItemClick handler is set.
        /// </summary>
        public bool PerformItemClick(int position)
        {
            ItemClick?.Invoke(this, new ItemClickEventArgs(position));
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
            return ItemClick != null;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) { Position = position; }
            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context) { }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context) { }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>
        /// Does nothing; Rows asks the adapter afresh on each call.
        /// </summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    public class VideoView : View
    {
        private MediaPlayer.IOnPreparedListener listener;

        public VideoView(Context context) : base(context) { }
        public VideoView(Context context, IAttributeSet attrs) : base(context) { }

        public Android.Net.Uri VideoUri { get; private set; }
        public bool IsPlaying { get; private set; }

        public void SetVideoURI(Android.Net.Uri uri) => VideoUri = uri;

        /// <summary>
        /// The listener is called at once with a new player, before any video is loaded, where
        /// Android calls it when the video is prepared.
        /// </summary>
        public void SetOnPreparedListener(MediaPlayer.IOnPreparedListener listener)
        {
            this.listener = listener;
            listener.OnPrepared(new MediaPlayer());
        }

        public void Start() => IsPlaying = true;

        public void Pause() => IsPlaying = false;
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { Argb = argb; }
        public Color(int r, int g, int b) : this(unchecked((int)0xFF000000) | r << 16 | g << 8 | b) { }

        public int Argb { get; }
        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; }
        public float TextSize { get; set; }
    }

    /// <summary>
    /// Drawing calls do nothing.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
        public void DrawText(string text, int start, int end, float x, float y, Paint paint) { }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
    }

    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Drawable(int id)
        {
            Id = id;
        }

        public int Id { get; }
    }
}

namespace Android.Media
{
    public class MediaPlayer : Java.Lang.Object
    {
        public bool Looping { get; set; }

        public interface IOnPreparedListener
        {
            void OnPrepared(MediaPlayer mp);
        }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        /// <summary>
        /// The hex digits are padded on the left with F: "#RRGGBB" becomes opaque "FFRRGGBB" as on
        /// Android, but a short "#123" becomes "FFFFF123" rather than Android's "#112233".
        /// </summary>
        public static int GetColor(Context context, int id) => int.Parse(ResourceTable.Value("Color", id).TrimStart('#').PadLeft(8, 'F'), NumberStyles.HexNumber);
    }
}

namespace Android.Support.V7.Widget
{
    public class CardView : Android.Widget.FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, IAttributeSet attrs) : base(context) { }
    }
}

namespace Android.Support.Design.Widget
{
    public class Snackbar
    {
        public const int LengthLong = 0;

        private string text;

        /// <summary>
        /// The view and duration are ignored; each snackbar is cleared after three seconds, even
        /// one Android would keep until dismissed.
        /// </summary>
        public static Snackbar Make(Android.Views.View view, string text, int duration) => new Snackbar { text = text };

        /// <summary>
        /// Shown for about three seconds, as a long snackbar is.
        /// </summary>
        public void Show()
        {
            Phone.Snackbar = text;
            Phone.PostDelayed(() => { if (Phone.Snackbar == text) Phone.Snackbar = null; }, 3000);
        }
    }
}
