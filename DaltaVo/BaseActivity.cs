/*
 * Every screen that derives from this class is in the shared DataSouse.listActivity list for as
 * long as it exists. Each screen also gets its own DataSouse instance in souse.
 */
using Android.App;
using Android.OS;
using SELBENOR.Controller;

namespace DaltaVo
{
    /// <summary>
    /// 界面基类：打开时登记到 DataSouse.listActivity，关闭时移除
    /// </summary>
    public class BaseActivity : Activity, IActivity
    {
        protected DataSouse souse = new DataSouse();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Add and remove take the same lock, so they never interleave on the shared list.
            lock (DataSouse.listActivity)
            {
                DataSouse.listActivity.Add(this);
            }
        }

        protected override void OnDestroy()
        {
            lock (DataSouse.listActivity)
            {
                DataSouse.listActivity.Remove(this);
            }
            base.OnDestroy();
        }
    }
}
