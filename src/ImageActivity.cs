using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using WellaTor.Resources.layout;

namespace WellaTor
{
    /// <summary>
    /// Takes photos of one item. The item code comes from the "CodeUsed" extra; with "TakePicture" set to "1", or
    /// the quick camera setting on, the camera opens at once.
    /// </summary>
    [Activity(Theme = "@style/CustomStyle")]
    public class ImageActivity : Activity
    {
        private TextView ImageCode;
        private RecyclerView ImageList;
        private Button TakePhotoButton;
        private Button DoneButton;
        private List<Image> Images = new List<Image>();
        private CustomImageAdapter ListAdapter;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.activity_image);

            ImageCode = FindViewById<TextView>(Resource.Id.imageCode);
            ImageList = FindViewById<RecyclerView>(Resource.Id.imageList);
            TakePhotoButton = FindViewById<Button>(Resource.Id.takePhotoButton);
            DoneButton = FindViewById<Button>(Resource.Id.imageDoneButton);

            Functies.codeUsed = Intent.GetStringExtra("CodeUsed");
            ImageCode.Text = Functies.codeUsed;

            ListAdapter = new CustomImageAdapter(this, Resource.Layout.CustomImageRow, Images);
            ImageList.SetLayoutManager(new LinearLayoutManager(this));
            ImageList.SetAdapter(ListAdapter);

            TakePhotoButton.Click += delegate (object c, EventArgs e)
            {
                TakePhotoAsync();
            };
            // Back also finishes, so the photo screen's counter shows the new photos on resume.
            DoneButton.Click += delegate (object c, EventArgs e)
            {
                Finish();
            };

            ISharedPreferences preferences = Android.App.Application.Context.GetSharedPreferences(GetString(Resource.String.PREFERENCES_FILE_KEY), FileCreationMode.Private);
            if (Intent.GetStringExtra("TakePicture") == "1" || preferences.GetBoolean("quickCameraBool", false))
            {
                TakePhotoAsync();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            Functies.CurrentScherm = Functies.CurScherm.FotoMaakScherm;
        }

        /// <summary>
        /// Saves the photo as "code_yyMMddHHmmssfff.jpg" in the photo folder and lists it. A cancelled camera gives
        /// null and saves nothing.
        /// </summary>
        private async void TakePhotoAsync()
        {
            FileResult photo = await MediaPicker.CapturePhotoAsync();
            if (photo == null)
            {
                return;
            }

            string path = $"{Functies.FotoFolder}/{Functies.codeUsed}_{DateTime.Now:yyMMddHHmmssfff}.jpg";
            using (Stream source = await photo.OpenReadAsync())
            using (FileStream target = File.Create(path))
            {
                await source.CopyToAsync(target);
            }

            Functies.LastFoto = new Java.IO.File(path);
            Functies.NewFotos.Add(path);
            Images.Add(new Image(Drawable.CreateFromPath(path)));
            ListAdapter.NotifyDataSetChanged();
        }
    }
}
