/*
 * Shows a long, centred toast whose text is the message object's string, using one of seven edit
 * activities as the context. Each constructor fills exactly one activity field and leaves the
 * other six null, so the Arg1 value a sender puts on the message must pick the field that this
 * instance was built with.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace DaltaVo
{
    public class IEHander : Handler
    {
        /// <summary>
        /// Only the field matching the constructor that was called is set; all the others stay null
        /// for the life of the handler.
        /// </summary>
        EditCnNameActivity editCnNameActivity;
        EditEmailActivity editEmailActivity;
        EditNicknameActivity editNicknameActivity;
        EditPhotoActivity editPhotoActivity;
        EditSexActivity editSexActivity;
        EditSignatureActivity editSignatureActivity;
        EditTelActivity editTelActivity;
        public IEHander(EditCnNameActivity editCnNameActivity)
        {
            this.editCnNameActivity = editCnNameActivity;
        }
        public IEHander(EditEmailActivity editEmailActivity)
        {
            this.editEmailActivity = editEmailActivity;
        }
        public IEHander(EditNicknameActivity editNicknameActivity)
        {
            this.editNicknameActivity = editNicknameActivity;
        }
        public IEHander(EditPhotoActivity editPhotoActivity)
        {
            this.editPhotoActivity = editPhotoActivity;
        }
        public IEHander(EditSexActivity editSexActivity)
        {
            this.editSexActivity = editSexActivity;
        }
        public IEHander(EditSignatureActivity editSignatureActivity)
        {
            this.editSignatureActivity = editSignatureActivity;
        }
        public IEHander(EditTelActivity editTelActivity)
        {
            this.editTelActivity = editTelActivity;
        }
        //重写消息处理方法
        public override void HandleMessage(Message msg)
        {
            // The text comes from msg.Obj, so a message sent without an object makes this ToString
            // call throw a NullReferenceException.
            string val = msg.Obj.ToString();
            Context context;
            // Arg1 selects the context, from 1 for the cn-name activity up to 7 for the tel
            // activity; for example, Arg1 = 3 picks editNicknameActivity, which is non-null only
            // when the nickname constructor was used.
            switch (msg.Arg1)
            {
                case 1:
                    context = editCnNameActivity;
                    break;
                case 2:
                    context = editEmailActivity;
                    break;
                case 3:
                    context = editNicknameActivity;
                    break;
                case 4:
                    context = editPhotoActivity;
                    break;
                case 5:
                    context = editSexActivity;
                    break;
                case 6:
                    context = editSignatureActivity;
                    break;
                case 7:
                    context = editTelActivity;
                    break;
                // Any other Arg1, including 0, falls back to the cn-name field, which is null
                // unless the handler was made with that constructor.
                default:
                    context = editCnNameActivity;
                    break;
            }
            Toast toast = Toast.MakeText(context, val, ToastLength.Long);
            // Centre gravity with zero x and y offsets places the toast in the middle of the
            // screen.
            toast.SetGravity(GravityFlags.Center, 0, 0);
            toast.Show();
        }
    }
}
