/*
 * Adapts any list to a ListView. Count follows the list passed in, and item ids are positions.
 * Each row is inflated from layout and handed, with its item, to the bind callback to fill.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace DaltaVo
{
    /// <summary>
    /// 通用列表适配器：每行填充一次布局，再交给 bind 绑定数据
    /// </summary>
    public class IAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly List<T> items;
        readonly int layout;
        readonly Action<View, T> bind;

        public IAdapter(Context context, List<T> items, int layout, Action<View, T> bind)
        {
            this.context = context;
            this.items = items;
            this.layout = layout;
            this.bind = bind;
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // convertView is not reused: a new row is inflated on every call, so bind always
            // starts from the layout's defaults.
            View view = LayoutInflater.From(context).Inflate(layout, null);
            bind(view, items[position]);
            return view;
        }
    }
}
