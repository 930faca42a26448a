/*
 * Drives the profile screen and its edit screens through AppSession's text commands, reading
 * results from the screen dump each command returns and from the cached profile JSON in
 * DataSouse.DictUserInfomation. The first test passes false and calls Login itself; the others tap
 * into the profile directly. Edits stick only when the service accepts them: a bad token or a
 * stopped service leaves the cached profile as it was. Changes saved through the service by
 * another session show up on the screens.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;
using Xunit;

namespace DaltaVo.Tests
{
    /// <summary>The profile screen (UserInfomationActivity) and its edit screens, opened from the main screen.</summary>
    public class ProfileTests
    {
        /// <summary>
        /// Deserialized afresh on each read, so it reflects the latest write to the cache.
        /// </summary>
        static UserInfomation Cached => JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);

        /// <summary>Opens the row's edit screen, types the text into the field and saves.</summary>
        static string Edit(AppSession app, string row, string field, string text, string save = "ButtonConfirm")
        {
            // The half-second wait lets the save finish before the returned screen is read.
            return app.Do("tap relativeLayoutUserInfomation" + row, "type " + field + " " + text, "tap " + save, "wait 0.5");
        }

        [Fact]
        public void ProfileShowsFieldsAndUnfilled()
        {
            using (var app = new AppSession(false))
            {
                app.Login("lina", "ln123456");
                string profile = app.Do("tap imageButtonUserInfomation");
                Assert.Contains("imageViewUserInfomationPhoto ImageView image=im_avatar_unknow", profile);
                Assert.Contains("textViewUserInfomationNickname TextView \"未填写\"", profile);
                Assert.Contains("textViewUserInfomationCNName TextView \"李娜\"", profile);
                Assert.Contains("textViewUserInfomationSex TextView \"女\"", profile);
                Assert.Contains("textViewUserInfomationSignature TextView \"未填写\"", profile);
                Assert.Contains("textViewUserInfomationTel TextView \"13800138002\"", profile);
                Assert.Contains("textViewUserInfomationEmail TextView \"lina@example.com\"", profile);
            }
        }

        [Fact]
        public void EditScreensSaveProfile()
        {
            using (var app = new AppSession())
            {
                app.Do("tap imageButtonUserInfomation");
                // The edit screen opens with the current value filled in, and back leaves it
                // without saving.
                Assert.Contains("editTextEditCnName EditText \"张伟\"", app.Do("tap relativeLayoutUserInfomationCNName", "back"));
                // The Chinese-name and nickname screens save with "submit"; the others use the
                // default ButtonConfirm.
                Assert.Contains("textViewUserInfomationCNName TextView \"张大伟\"", Edit(app, "CNName", "editTextEditCnName", "张大伟", "submit"));
                // Name does not follow CnName: after this edit it still holds the old nickname,
                // and only the nickname edit below changes it.
                Assert.Equal("阿伟", Cached.Name);
                Assert.Contains("textViewUserInfomationNickname TextView \"大伟\"", Edit(app, "Nickname", "editTextEditNickname", "大伟", "submit"));
                Assert.Equal("大伟", Cached.Name);
                Assert.Contains("radioButtonBoy RadioButton \"男\" checked", app.Do("tap relativeLayoutUserInfomationSex"));
                // The girl option is saved as Sex 0, as the final check confirms.
                Assert.Contains("textViewUserInfomationSex TextView \"女\"", app.Do("check radioButtonGirl", "tap ButtonConfirm", "wait 0.5"));
                Assert.Contains("textViewUserInfomationSignature TextView \"新签名\"", Edit(app, "Signature", "editTextEditSignature", "新签名"));
                Assert.Contains("textViewUserInfomationTel TextView \"13900000000\"", Edit(app, "Tel", "eidtTextEditTel", "13900000000"));
                Assert.Contains("textViewUserInfomationEmail TextView \"dw@example.com\"", Edit(app, "Email", "editTextEditEmail", "dw@example.com"));
                // An empty number closes without saving.
                Assert.Contains("textViewUserInfomationTel TextView \"13900000000\"", Edit(app, "Tel", "eidtTextEditTel", ""));
                UserInfomation saved = Cached;
                // Every edit above is in the cache, and the blank Tel edit did not overwrite the
                // number.
                Assert.Equal(new object[] { "张大伟", "大伟", 0, "新签名", "13900000000", "dw@example.com" },
                    new object[] { saved.CnName, saved.NickName, saved.Sex, saved.Signature, saved.Tel, saved.Email });
            }
        }

        [Fact]
        public void SaveFailureShowsToastAndKeepsProfile()
        {
            using (var app = new AppSession())
            {
                app.Do("tap imageButtonUserInfomation");
                string before = DataSouse.DictUserInfomation;
                DataSouse.Token = "bad";
                // With an invalid token the save fails, a toast shows the service's message and
                // the edit screen stays open, hence the back before each next edit.
                Assert.Contains("toast: token无效", Edit(app, "CNName", "editTextEditCnName", "张大伟", "submit"));
                Assert.Contains("toast: token无效", app.Do("back") + Edit(app, "Nickname", "editTextEditNickname", "大伟", "submit"));
                string sex = app.Do("back", "tap relativeLayoutUserInfomationSex", "check radioButtonGirl", "tap ButtonConfirm", "wait 0.5");
                Assert.Contains("toast: token无效", sex);
                // The sex screen also stays open after its failed save.
                Assert.Contains("== EditSexActivity", sex);
                // With the service stopped, the remaining three edits fail with a network toast
                // instead of the token one.
                app.Server.Stop();
                foreach (var edit in new[] { new[] { "Signature", "editTextEditSignature" }, new[] { "Tel", "eidtTextEditTel" }, new[] { "Email", "editTextEditEmail" } })
                {
                    Assert.Contains("toast: 网络异常，稍后重试", app.Do("back") + Edit(app, edit[0], edit[1], "x"));
                }
                // No failed save touched the cached profile.
                Assert.Equal(before, DataSouse.DictUserInfomation);
                Assert.DoesNotContain("exception:", app.Do("back"));
                // Ends the socket's reconnecting, so it does not reach the next test's service.
                DataSouse.socketClose = true;
                app.Do("wait 2.5");
            }
        }

        [Fact]
        public async Task ProfileChangePushRefreshesFriendAndSelf()
        {
            using (var app = new AppSession())
            {
                // Another account renames itself through the service; the new name must reach this
                // app without any tap.
                await Change("lina", "ln123456", info => info.CnName = "李小娜");
                string main = app.Do("wait 1");
                // Splitting on the quoted name and skipping the first piece leaves one piece per
                // occurrence. Single therefore means the new name appears exactly once on the
                // latest main screen.
                Assert.Single(main.Split("== MainActivity").Last().Split("\"李小娜\"").Skip(1));
                Assert.DoesNotContain("\"李娜\"", main);
                // The user's own profile changed elsewhere (e.g. the web workbench).
                await Change("zhangwei", "zw123456", info => info.Signature = "别处修改");
                Assert.Contains("textViewUserInfomationSignature TextView \"别处修改\"", app.Do("wait 1", "tap imageButtonUserInfomation"));
            }
        }

        /// <summary>The other party saves a profile change through the service.</summary>
        static async Task Change(string user, string password, System.Action<UserInfomation> change)
        {
            // Logs in through the service, reads the token from the reply's "token" field, and
            // uses it both to read and to save the profile.
            string token = (string)JObject.Parse(await IRead.TokenLogin(user, password))["token"];
            UserInfomation info = JsonConvert.DeserializeObject<UserInfomation>(await IRead.GetUserInfomation(token));
            change(info);
            // The profile is saved with lower-cased keys, the shape JObjectUserInfomationToLower
            // produces.
            await IRead.OperateUserInfomation(token, ISerialization.JObjectUserInfomationToLower(info).ToString());
        }

        [Fact]
        public void PhotoMenuAsksCameraOrGalleryThenCrop()
        {
            using (var app = new AppSession())
            {
                // The menu offers camera or gallery. The request codes below are 1000 for the
                // camera, 1001 for the gallery and 1002 for the crop.
                Assert.Contains("menu: 拍照 | 从相册选择", app.Do("tap imageButtonUserInfomation", "tap relativeLayoutUserInfomationPhoto", "tap imageButtonMenu"));
                Assert.Contains("permission: Camera?", app.Do("menu 拍照"));
                // Denying the camera permission starts nothing.
                Assert.DoesNotContain("waiting:", app.Do("deny"));
                string camera = app.Do("tap imageButtonMenu", "menu 拍照", "allow");
                Assert.Contains("waiting: android.media.action.IMAGE_CAPTURE (request 1000)", camera);
                // The camera answers with no data: the crop takes the file the camera was told to write.
                Assert.Matches("waiting: com.android.camera.action.CROP file://.*/Pictures/mn_[0-9a-f]{32}.png \\(request 1002\\)", app.Do("result ok"));
                Assert.Contains("(request 1001)", app.Do("result ok", "tap imageButtonMenu", "menu 从相册选择"));
                // A gallery result hands its content URI to the crop, again as request 1002.
                Assert.Contains("(request 1002)", app.Do("result ok content://media/external/images/1"));
            }
        }
    }
}
