/*
 * Lets the user replace the profile picture shown in imageViewPhoto, which OnStart fills from the
 * cached user record's PhotoSrc. A popup menu offers the camera or a gallery picker, and each is
 * started for a result. OnActivityResult passes the returned image to CropRawPhoto, which starts
 * the system crop activity. Request codes tie the steps together: 1000 for the camera, 1001 for
 * the gallery and 1002 for the crop. The camera's output path is kept in cameraFile between
 * starting the capture and receiving its result.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Widget;
using FFImageLoading;
using SELBENOR.Comm;
using SELBENOR.Controller;
using SELBENOR.Data;
using SELBENOR.Model;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;

namespace DaltaVo
{



    /// <summary>
    /// finalFile and originalFile are expression-bodied, so every read builds a new path with a
    /// fresh GUID, such as mn_ followed by 32 hex digits and .png. Code that needs the same path
    /// twice must store the first value it reads.
    /// </summary>
    [Activity(Label = "EditPhotoActivity",
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop)]
    public class EditPhotoActivity : BaseActivity
    {

        //存放拍摄图片的文件位置
        private Java.IO.File finalFile =>    new Java.IO.File(
                       Android.OS.Environment.GetExternalStoragePublicDirectory(
                           Android.OS.Environment.DirectoryPictures), "mn_" + Guid.NewGuid().ToString().Replace("-","") + ".png");

        //存储拍摄照片的原始图片路径
        private Java.IO.File originalFile => new Java.IO.File(
            Android.OS.Environment.GetExternalStoragePublicDirectory(
                Android.OS.Environment.DirectoryPictures), "mn_" + Guid.NewGuid().ToString().Replace("-", "") + ".png");
        /// <summary>
        /// Target of both the initial load in OnStart and any later image loading.
        /// </summary>
        private ImageView imageViewPhoto;
        //相机写入的文件
        private Java.IO.File cameraFile;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Xamarin.Essentials must be initialised with this activity before any of its APIs are
            // used.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            SetContentView(Resource.Layout.edit_photo);

            ImageButton imageBtnBack=base.FindViewById<ImageButton>(Resource.Id.imageBtnBack);
            imageBtnBack.Click += (o, e) =>
            {
                this.Finish();
            };


            imageViewPhoto = FindViewById<ImageView>(Resource.Id.imageViewPhoto);

            IEHander handler = new IEHander(this);


            ImageButton imageButtonMenu = base.FindViewById<ImageButton>(Resource.Id.imageButtonMenu);
            // A new popup menu is built and inflated on every click, so no menu state carries over
            // between clicks.
            imageButtonMenu.Click += (o, e) =>
            {
                // This will display a popup menu to the anchor view.  
                PopupMenu menu = new PopupMenu(this, imageButtonMenu);
                // Specify the layout to use when the popup menu is shown:  
                menu.Inflate(Resource.Menu.photo);

                // Handle item selection and dismiss the popup menu:
                menu.MenuItemClick += async (s1, arg1) =>
                {

                    // The branch is chosen by comparing the item's title text with string
                    // resources, so the titles in Resource.Menu.photo must match OpenCamera and
                    // OpenLocalPhoto exactly or the click does nothing.
                    String title = arg1.Item.TitleFormatted.ToString();

                    if (title == Resources.GetString(Resource.String.OpenCamera)) {
                       

                        // The camera permission is requested only when not already granted. The
                        // capture starts only if the final status is Granted, and any other status
                        // ends the click silently.
                        var status = await CrossPermissions.Current.CheckPermissionStatusAsync<CameraPermission>();
                        if (status != PermissionStatus.Granted)
                        {
                            if (await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(
                                    Plugin.Permissions.Abstractions.Permission.Location))
                            {
                                //提示 不用处理
                            }

                            status = await CrossPermissions.Current.RequestPermissionAsync<CameraPermission>();
                        }
                        if (status == PermissionStatus.Granted)
                        {
                            //进行操作
                       
                            Intent intent = new Intent("android.media.action.IMAGE_CAPTURE");

                            // The camera is asked to write to a newly named file under the public
                            // Pictures directory, kept for the crop.
                            intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(cameraFile = this.originalFile));
                            intent.PutExtra("android.intent.extra.videoQuality", 1);

                            // The new path is stored in cameraFile because reading originalFile
                            // again would give a different name. OnActivityResult crops from that
                            // stored path when request 1000 returns.
                            this.StartActivityForResult(intent, 1000);
                            
                        }
                        else if (status != PermissionStatus.Unknown)
                        {

                        }

                    } else if (title == Resources.GetString(Resource.String.OpenLocalPhoto)) {


                       

                        Intent intent = new Intent(Intent.ActionGetContent, null);
                        intent.SetType("image/*");

                        intent.PutExtra(MediaStore.ExtraOutput, Android.Net.Uri.FromFile(this.originalFile));
                        intent.PutExtra("android.intent.extra.videoQuality", 1);

                        // Result code 1001 makes OnActivityResult crop the picked image's URI
                        // directly.
                        this.StartActivityForResult(intent, 1001);
                    }

                   

                };

                menu.DismissEvent += (s2, arg2) =>
                {
                    System.Console.WriteLine("menu dismissed");
                };

                menu.Show();



            };


            

        }

        protected override void OnResume()
        {
            base.OnResume();

          

        }

        /// <summary>
        /// OnStart runs each time the activity becomes visible, including after returning from the
        /// camera or crop, so the picture is reloaded from the cached JSON each time.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            UserInfomation Mm_UserInfomation = JsonConvert.DeserializeObject<UserInfomation>(DataSouse.DictUserInfomation);

            if (Mm_UserInfomation.PhotoSrc!=string.Empty) { 
            // FFImageLoading fetches the URL and sets the image on the view.
            ImageService.Instance.LoadUrl(Mm_UserInfomation.PhotoSrc).Into(imageViewPhoto);
            }
        }

        /// <summary>
        /// Asks the system crop activity for a square 1:1 crop scaled to 100 by 100 pixels in JPEG.
        /// It also asks for the bitmap in the result intent and for output to a freshly named file
        /// under Pictures. The result arrives as request 1002.
        /// </summary>
        public void CropRawPhoto(Android.Net.Uri uri)
        { 
           
            Intent intent = new Intent("com.android.camera.action.CROP");
            intent.SetDataAndType(uri, "image/*");
            intent.PutExtra("crop", "true");
            intent.PutExtra("scaleUpIfNeeded", true);
            intent.PutExtra("aspectX", 1);
            intent.PutExtra("aspectY", 1);
            intent.PutExtra("outputFormat", Bitmap.CompressFormat.Jpeg);
            intent.PutExtra("outputX", 100);
            intent.PutExtra("outputY", 100);

            intent.PutExtra("scale", true);
            intent.PutExtra("noFaceDetection", true);

            intent.PutExtra("return-data", true);

            intent.PutExtra("android.intent.extra.videoQuality", 1);
            intent.PutExtra("output", Android.Net.Uri.FromFile(this.finalFile));
            this.StartActivityForResult(intent, 1002);
 
        }

        protected override void OnActivityResult(int requestCode, Result ResultStatus, Intent data)
        {
            // Cancelled results are ignored, and so are empty ones except the camera's, which
            // wrote to cameraFile and often returns no data.
            if (ResultStatus == Result.Ok && (data != null || requestCode == 1000))
            {

                //拍照
                if (requestCode == 1000)
                {

                    // The file URI is rebuilt from the path stored when the capture was started.
                    CropRawPhoto(Android.Net.Uri.FromFile(cameraFile));
                }
                else if (requestCode == 1001)
                {
                    // The gallery's content URI is handed to the crop as it was returned.
                    CropRawPhoto(data.Data);
                   
                }
                else if (requestCode == 1002)
                {

            

                }
            }
        }
    }
}
