/*
 * Account operations that each open a typed BaseService for one endpoint, send App.UserName and
 * App.Password inside the request model, and check the response with HandleResult. The constructor
 * installs the global JSON defaults first. Before an avatar upload, images over 256 KB are
 * re-encoded at falling quality into a file in the application folder, and the upload streams that
 * file.
 */
using System;
using System.Text;
using SydaTia.Models;
using SydaTia.Models.Response;
using SydaTia.Models.Request;
using SydaTia.Service;
using SydaTia.ViewModels;
using System.Drawing;
using System.IO;

namespace SydaTia.ServiceLogic
{
    public class AccountService : BaseService
    {
        public AccountService()
        {
            Bootstrap.Initialize();
        }

        public bool ModifyUserInfo(string newName)
        {
            using (var baseService = new BaseService<ResultWithData<DataModel>>("appapi/modifyUserInfo"
                ))
            {
                ModifyUserInfoModel postModel = new ModifyUserInfoModel(App.UserName, App.Password);

                postModel.NickName = newName;

                return baseService.PostData(postModel).HandleResult();
            }
        }

        public bool ChangePassword(string oldPW, string newPW)
        {
            using (var baseService = new BaseService<ResultWithData<DataModel>>("appapi/changePassword"))
            {
                ChangePasswordModel model = new ChangePasswordModel(App.UserName, App.Password);
                // The old password is sent through MD5Hash, while the new one is sent as passed
                // in.
                model.OldPassword = BaseTokenDataModel.MD5Hash(oldPW);
                model.NewPassword = newPW;
                if (baseService.PostData(model).HandleResult())
                {
                    // On success, App.Password becomes the MD5 hash of the new password. The saved
                    // copy is replaced only if a password was already stored, so nothing new gets
                    // persisted.
                    App.Password = BaseTokenDataModel.MD5Hash(newPW);
                    if (!string.IsNullOrEmpty(Properties.Settings.Default.StoredPwd))
                    {
                        Properties.Settings.Default.StoredPwd = App.Password;
                        Properties.Settings.Default.Save();
                    }
                    return true;
                }

                return false;
            }
        }

        public string UploadUserLogo(string imagePath)
        {
            using (var baseService = new BaseService<ResultWithData<ImageDataModel>>("appapi/uploadUserLogo"))
            {
                var user = new UploadUserLogoModel(App.UserName, App.Password);
                
                ResultWithData<ImageDataModel> result = null;
                // The upload reads the compressed copy when the original exceeded 256 KB, and the
                // original otherwise. The stream is closed before the result is inspected.
                using (var file = File.Open(CompressImageToAvalialeSize(imagePath), FileMode.Open, FileAccess.Read, FileShare.Read))
                {
					result = baseService.UploadFile("imgFile", file, user);
                }

                if (result.HandleResult())
                {
                    // Returns the image reference from the response, or an empty string when
                    // HandleResult reports failure.
                    return result.Data.ImgFile;
                }

                return "";
            }
        }

        public string GetUserLogo()
        {
            using (var baseService = new BaseService<ResultWithData<ImageDataModel>>("appapi/getUserLogo"))
            {
                var user = new BaseTokenDataModel(App.UserName, App.Password);

                ResultWithData<ImageDataModel> result = baseService.GetData(user);

                if (result.HandleResult())
                {
                    return result.Data.ImgFile;
                }

                return "";
            }
        }

        public bool ModifyConfRoom(ZSConfModel vModel)
        {
            using (var baseService = new BaseService<SimpleResult>("appapi/zsconfModify"))
            {
                // Booleans map to codes: OptionJbh true is 1 and false is 0, while both video
                // options use 1 for true and 2 for false.
                var model = new ZSConfDataModel(App.UserName, App.Password)
                {
                    OptionJbh = vModel.OptionJbh?1:0,
                    OptionVideoHost =vModel.OptionVideoHost?1:2,
                    OptionVideoParticipants =vModel.OptionVideoParticipants?1:2,
                    HostKey = vModel.HostKey,
                    MeetingNumber = vModel.MeetingNumber
                };
                return baseService.PostData(model).HandleResult();
            }
        }

        public string CompressImageToAvalialeSize(string imagePath, int compressRatio = 70)
        {
            FileInfo fileInfo = new FileInfo(imagePath);
            

            string compressedFilePath = "";
            // 256 KB is 262144 bytes. Files at or below that size are returned unchanged.
            if (fileInfo.Length > 1024 * 256)
            {
                System.Drawing.Image image = System.Drawing.Image.FromFile(imagePath);
                string imageExtension = GetImageExtension(image);
                image.Dispose();
                // The name uses the ImageFormat property name, for example "avatar.Png", or just
                // "avatar" when no format matches. Any earlier copy is deleted first.
                compressedFilePath = System.IO.Path.Combine(BrisaLinInitTask.AppPath, string.IsNullOrEmpty(imageExtension)? "avatar":"avatar."+imageExtension);

                if (System.IO.File.Exists(compressedFilePath))
                {
                    System.IO.File.Delete(compressedFilePath);
                }
            }

            if (!String.IsNullOrEmpty(compressedFilePath))
            {
                GetPicThumbnail(imagePath, compressedFilePath, compressRatio);
                FileInfo compressedFileInfo = new FileInfo(compressedFilePath);

                // Each retry re-encodes the original at quality lowered by 10 and overwrites the
                // same file, so 70 goes to 60, 50 and on to 0. Recursion stops at 0 even if the
                // file is still large, and the returned path is the same either way.
                if(compressedFileInfo.Length > 1024*256 && compressRatio > 0)
                {
                    CompressImageToAvalialeSize(imagePath, compressRatio - 10);
                }

                imagePath = compressedFilePath;
            }

            return imagePath;
        }

        /// <summary>
        /// Re-encodes the source at the given quality with the first encoder whose description is
        /// "JPEG". Without one, it saves in the source format with no quality setting. A save
        /// failure returns false, but a load failure propagates because loading happens before the
        /// try.
        /// </summary>
        public static bool GetPicThumbnail(string sFile, string outPath, int quality)
        {
            System.Drawing.Image image = System.Drawing.Image.FromFile(sFile);
            System.Drawing.Imaging.ImageFormat tFormat = image.RawFormat;
            
            System.Drawing.Imaging.EncoderParameters ep = new System.Drawing.Imaging.EncoderParameters();
            long[] qualityValues = new long[1];
            qualityValues[0] = quality;

            System.Drawing.Imaging.EncoderParameter eParam = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, qualityValues);
            ep.Param[0] = eParam;

            try
            {
                System.Drawing.Imaging.ImageCodecInfo[] arrayICI = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
                System.Drawing.Imaging.ImageCodecInfo jpegICIinfo = null;

                for (int x = 0; x < arrayICI.Length; x++)
                {
                    if (arrayICI[x].FormatDescription.Equals("JPEG"))
                    {
                        jpegICIinfo = arrayICI[x];
                        break;
                    }
                }
                if (jpegICIinfo != null)
                {
                    image.Save(outPath, jpegICIinfo, ep);
                }
                else
                {
                    image.Save(outPath, tFormat);
                }

                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Disposing in finally releases the source image even when saving throws.
                image.Dispose();
            }
        }

        /// <summary>
        /// Compares the image's raw format GUID with each public static ImageFormat property and
        /// returns the matching property's name, such as "Jpeg" or "Png". An unknown format gives
        /// an empty string.
        /// </summary>
        public string GetImageExtension(System.Drawing.Image p_Image)
        {
            foreach (System.Reflection.PropertyInfo p_PropInfo in typeof(System.Drawing.Imaging.ImageFormat).GetProperties(System.Reflection.BindingFlags.Static|System.Reflection.BindingFlags.Public))
                if (((System.Drawing.Imaging.ImageFormat)p_PropInfo.GetValue(null,null)).Guid.Equals(p_Image.RawFormat.Guid))
                    return p_PropInfo.Name; 
            return ""; 
        }
        
    }
}
