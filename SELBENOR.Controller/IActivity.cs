namespace SELBENOR.Controller
{
    /// <summary>
    /// 打开的界面
    /// </summary>
    public interface IActivity
    {
        void Finish();
    }
}
