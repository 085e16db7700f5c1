/*
 * Wraps the server's "api/Application/UserAppDetail" file endpoints and keeps a locally stored
 * UserAppDetailModel in step with uploads. Lookups and deletes go only to the server and leave
 * local data alone. An upload serializes the file, sends it with PUT, and records the server's
 * reply in the local model under its category. Each public method logs any exception and returns
 * null, 0 or false, so callers check the result rather than catch.
 */
using TorreLor.Model;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TorreLor.Services
{
    public class UserAppDetailService
    {
        private const string keyUserAppDetail = "UserAppDetail";
        /// <summary>
        /// Created lazily by Instance and cleared by DisposeObject or the finalizer.
        /// </summary>
        private static UserAppDetailService instance;

        public static UserAppDetailService Instance
        {
            get
            {
                return instance ?? (instance = new UserAppDetailService());
            }
        }

        private UserAppDetailService()
        {

        }

        /// <summary>
        /// Clears the static field whatever it points at.
        /// </summary>
        ~UserAppDetailService()
        {
            instance = null;
        }

        public static void DisposeObject()
        {
            instance = null;
        }

        /// <summary>
        /// An ID of 0 returns null without a network call. Any error also returns null.
        /// </summary>
        public async Task<ApplicationFile> GetApplicationFile(int fileID)
        {
            ApplicationFile file = null;

            try
            {
                if (fileID == 0)
                {
                    return file;
                }

                file = await RemoteDataService.Instance.HttpGet<ApplicationFile>($"api/Application/UserappDetail/File/{fileID}", false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return file;
        }

        /// <summary>
        /// appID defaults to 0 and is always sent in the query string. An error returns 0, which
        /// GetApplicationFile treats as "no file".
        /// </summary>
        public async Task<int> GetUserFileID(int appCategory, int appType, int appID = 0)
        {
            int fileID = 0;

            try
            {
                fileID = await RemoteDataService.Instance.HttpGet<int>($"api/Application/UserappDetail/FileID?appCategory={appCategory}&appType={appType}&appID={appID}", false);
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return fileID;
        }

        /// <summary>
        /// The reply is stored locally only when it is not null. If the local save fails,
        /// SaveUploadedFile logs it and the uploaded file is still returned.
        /// </summary>
        public async Task<CategoryApplicationFile> UploadFile(ApplicationFile file)
        {
            CategoryApplicationFile uploadedFile = null;

            try
            {
                var json = JsonConvert.SerializeObject(file);
                uploadedFile = await RemoteDataService.Instance.HttpPut<CategoryApplicationFile>("api/Application/UserAppDetail/File", json);

                if (uploadedFile != null)
                {
                    await SaveUploadedFile(uploadedFile);
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return uploadedFile;
        }

        /// <summary>
        /// Only the server is asked to delete; the entry in the local model stays. An error returns
        /// false.
        /// </summary>
        public async Task<bool> DeleteFile(int id)
        {
            bool deleteSuccessful = false;

            try
            {
                deleteSuccessful = await RemoteDataService.Instance.HttpDelete<bool>($"api/Application/UserAppDetail/File/{id}");
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }

            return deleteSuccessful;
        }

        private async Task SaveUploadedFile(CategoryApplicationFile file)
        {
            try
            {
                // With nothing stored yet, a new model is built, so the first upload creates the
                // local record.
                var userAppDetail = await Get() ?? new UserAppDetailModel();

                // Categories other than Identity and FinancialProof are not saved locally.
                switch (file.Category)
                {
                    case ApplicationCategory.Identity:
                        // Each list holds at most one file per Type added here. Example: if the
                        // Identity list already has a file of type X, uploading another of type X
                        // keeps the old entry, and the model is saved unchanged.
                        CategoryApplicationFile existingIdentityFile = userAppDetail.Identity.IdentityFileList.Where(f => f.Type == file.Type).FirstOrDefault();

                        if (existingIdentityFile == null)
                        {
                            userAppDetail.Identity.IdentityFileList.Add(file);
                        }

                        await Save(userAppDetail);
                        break;

                    case ApplicationCategory.FinancialProof:
                        CategoryApplicationFile existingFinancialProofFile = userAppDetail.Financial.FinancialFileList.Where(f => f.Type == file.Type).FirstOrDefault();

                        if (existingFinancialProofFile == null)
                        {
                            userAppDetail.Financial.FinancialFileList.Add(file);
                        }

                        await Save(userAppDetail);
                        break;
                }
            }
            catch (Exception ex)
            {
                LoggerService.TrackError(ex);
            }
        }

        private async Task Save(UserAppDetailModel item)
        {
            // A null model is ignored, so no empty record is written.
            if (item != null)
            {
                await LocalDataService.Instance.Save(keyUserAppDetail, item);
            }
        }

        private async Task<UserAppDetailModel> Get()
        {
            // Callers use ?? on this result, so a missing record leads to a fresh model.
            return await LocalDataService.Instance.Get<UserAppDetailModel>(keyUserAppDetail);
        }
    }
}
