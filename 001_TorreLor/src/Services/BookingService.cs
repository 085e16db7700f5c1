/*
 * Wraps the booking API calls made through RemoteDataService: inspection times, booking
 * submission, pre-qualification questions and answers, the failed-qualification email and
 * pre-approval checks. Every method catches and logs exceptions and then returns null or false, so
 * a failed call looks the same as an empty or negative answer. Time and booking responses are
 * cached in LocalDataService under the property ID as a string; ClearBookingResponse removes that
 * entry. The class is a lazily created singleton.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TorreLor.Model;

namespace TorreLor.Services
{
    public class BookingService
    {
        static BookingService instance;
        public static BookingService Instance => instance ?? (instance = new BookingService());
        BookingService() { }
        ~BookingService() { instance = null; }
        public static void DisposeObject() { instance = null; }

        /// <summary>
        /// Fetches the available times, caches them, then records how many available days the
        /// property has. The response is assigned before the count update, so if that update
        /// throws, the logged error still returns the fetched item.
        /// </summary>
        public async Task<BookingResponse> GetTimes(int propertyID)
        {
            BookingResponse item = null;
            try
            {
                item = await RemoteDataService.Instance.HttpGet<BookingResponse>("api/Booking/Times/" + propertyID.ToString(), true);
                await Save(item);

                if (item != null)
                {
                    await App.PropertyService.UpdateInspectionsAvailable(item.PropertyID, item.AvailableDays.Count);
                }
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return item;
        }

        /// <summary>
        /// Posts the serialized request and caches the returned response. Unlike GetTimes, it does
        /// not update the available-inspection count.
        /// </summary>
        public async Task<BookingResponse> SubmitBooking(BookingRequest request)
        {
            BookingResponse item = null;
            try
            {
                var json = JsonConvert.SerializeObject(request);
                item = await RemoteDataService.Instance.HttpPost<BookingResponse>($"api/Booking", json);

                await Save(item);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return item;
        }

        /// <summary>
        /// Non-positive IDs are ignored, matching Save, which only stores entries under positive
        /// IDs.
        /// </summary>
        public async Task ClearBookingResponse(int propertyID)
        {
            try
            {
                if (propertyID > 0)
                {
                    await LocalDataService.Instance.Remove<BookingResponse>(propertyID.ToString());
                }
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }

        public async Task<List<PreQualificationQuestion>> GetPreQualificationQuestionsAsync(Guid agentID, int propID)
        {
            List<PreQualificationQuestion> questions = null;
            try
            {
                var pars = $"?agentID={agentID}&propID={propID}";
                questions = await RemoteDataService.Instance.HttpGet<List<PreQualificationQuestion>>($"api/Booking/GetPrequalificationQuestionsFromLogicModel{pars}");

            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return questions;
        }

        /// <summary>
        /// The dictionary is serialized as a JSON object keyed by property ID. A null reply is
        /// logged together with that payload, and null is still returned.
        /// </summary>
        public async Task<List<MultiplePreQualificationQuestion>> GetMultiplePreQualificationQuestionsAsync(Dictionary<int, Guid> propsWithAgentIDs)
        {
            List<MultiplePreQualificationQuestion> questions = null;

            try
            {
                var json = JsonConvert.SerializeObject(propsWithAgentIDs);

                questions = await RemoteDataService.Instance.HttpPost<List<MultiplePreQualificationQuestion>>($"api/Booking/GetMultiplePrequalificationQuestionsFromLogicModel", json);

                if (questions == null)
                {
                    var properties = new Dictionary<string, string> { { "propsWithAgentIDs", json } };
                    LoggerService.TrackError(new ArgumentNullException(nameof(questions)), properties);
                }
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return questions;
        }

        

        /// <summary>
        /// The agent ID goes in the route and the answered questions go in the JSON body; true only
        /// when the server replies true.
        /// </summary>
        public async Task<bool> SavePrequalificationAnswersAsync(Guid agentID,  List<PreQualificationQuestion> questions)
        {
            var result = false;
            try
            {
                var json = JsonConvert.SerializeObject(questions);
                result = await RemoteDataService.Instance.HttpPost<bool>($"api/Booking/SavePrequalificationAnswersFromLogicModel/{agentID}", json);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        
        public async Task<bool> SaveMultiplePrequalificationAnswersAsync(List<MultiplePreQualificationQuestion> questions)
        {
            var result = false;
            try
            {
                var json = JsonConvert.SerializeObject(questions);
                result = await RemoteDataService.Instance.HttpPost<bool>($"api/Booking/SaveMultiplePrequalificationAnswersFromLogicModel", json);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        /// <summary>
        /// Sends the property together with the questions it failed as one payload.
        /// </summary>
        public async Task<bool> SendFailedQualificationEmail(PropertyModel property, List<PreQualificationQuestion> failedQuestions)
        {
            var result = false;
            try
            {
                var json = JsonConvert.SerializeObject(new FailedPrequalQuestion() { Property = property, PreQualificationQuestions = failedQuestions });
                result = await RemoteDataService.Instance.HttpPost<bool>($"api/Booking/SendFailedQualificationEmailFromLogicModel", json);
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        /// <summary>
        /// Reads property.Agent.ID, so a property without an agent throws, which is logged and
        /// reported as false.
        /// </summary>
        public async Task<bool> CheckPreApproval(PropertyModel property)
        {
            var result = false;
            try
            {
                result = await RemoteDataService.Instance.HttpGet<bool>($"api/Booking/CheckPreApproval/{property.Agent.ID}?propertyID={property.ID}");
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }
        public async Task<bool> CheckAppPreApprovalWithoutEmailAgents(PropertyModel property)
        {
            var result = false;
            try
            {
                result = await RemoteDataService.Instance.HttpGet<bool>($"api/Booking/CheckAppPreApprovalWithoutEmailAgents/{property.Agent.ID}?propertyID={property.ID}");
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
            return result;
        }

        /// <summary>
        /// Skips a null item and any item whose PropertyID is not positive, since a null PropertyID
        /// compares as not greater than 0.
        /// </summary>
        async Task Save(BookingResponse item)
        {
            if (item?.PropertyID > 0)
                await LocalDataService.Instance.Save<BookingResponse>(item.PropertyID.ToString(), item);
        }
    }
}
