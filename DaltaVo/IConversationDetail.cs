/*
 * Works out the height of the conversation message list from the screen height left after the top
 * bar, the input area and the optional emoji panel.
 */
using Android.Util;
using Android.Views;
using Android.Widget;

namespace DaltaVo
{
    /// <summary>
    /// 会话界面布局计算
    /// </summary>
    public class IConversationDetail
    {
        /// <summary>
        /// 顶栏、输入栏留白和表情栏的高度(dp)
        /// </summary>
        const int TopHeight = 50, InputPadding = 20, EmogiHeight = 200;

        /// <summary>
        /// 消息列表的高度：屏幕高减去顶栏、输入栏(每行加高，最多三行)和显示时的表情栏
        /// </summary>
        public static RelativeLayout.LayoutParams GetRelativeLayoutParams(bool emogiShown, DisplayMetrics dm, int lineCount)
        {
            // Example with Density 2, 1920 px, two lines and the emoji panel shown: input is
            // 60+40+40=140, and height is 1920-100-140-400=1280. The line count is clamped to
            // 1..3.
            int line = lineCount < 1 ? 1 : lineCount > 3 ? 3 : lineCount;
            int inputHeight = (int)(dm.Density * 30) + (line - 1) * (int)(dm.Density * 20) + (int)(dm.Density * InputPadding);
            int height = dm.HeightPixels - (int)(dm.Density * TopHeight) - inputHeight - (emogiShown ? (int)(dm.Density * EmogiHeight) : 0);
            return new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, height);
        }
    }
}
