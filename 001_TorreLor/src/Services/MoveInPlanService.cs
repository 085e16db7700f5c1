/*
 * Wraps the server's move-in API for the tenant app. Most remote methods send one request through
 * RemoteDataService and deserialize the JSON reply with Newtonsoft. On an error reply, an empty
 * reply or an exception they log and return a fallback such as false, Empty, Guid.Empty or null
 * instead of throwing. NavigateToMMIFlow combines several calls: it reads the request-ready
 * status, stops if the application is already in progress, and records a connection log, which in
 * turn saves the move-in data. It then opens a web view whose link ends with the parameters from
 * GetMMIParam. Production and other API types use different endpoints, base addresses and a test
 * flag, and the connection-service list is cached in local storage per instance and refreshed
 * hourly.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TorreLor.Extensions;
using TorreLor.Model;
using TorreLor.View.MoveIn;
using TorreLor.ViewModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PropertyModel = TorreLor.Model.PropertyModel;
using Xamarin.Essentials;


namespace TorreLor.Services
{
    /// <summary>
    /// A single shared object reached through Instance. Its only state is the reloaded flag, so a
    /// fresh object forces the connection-service list to be fetched again on first use.
    /// </summary>
    public class MoveInPlanService
    {
        /// <summary>
        /// Local storage key under which Reload saves the fetched connection-service list and from
        /// which GetAll reads it back.
        /// </summary>
        private const string keyMoveInServices = "MoveInServices";
        /// <summary>
        /// Local storage key for the UTC time of the last Reload, which Expired compares with the
        /// current time.
        /// </summary>
        private const string keyMoveInServicesLastUpdatedUTC = "MoveInServicesLastUpdatedUTC";

        /// <summary>
        /// Backing field for Instance. DisposeObject and the finalizer both clear it, so the next
        /// access builds a new object.
        /// </summary>
        private static MoveInPlanService instance;
        /// <summary>
        /// Set by Reload once the fetch and both saves finish. While it is false,
        /// GetConnectionService fetches regardless of the stored timestamp, and it resets each time
        /// the singleton is rebuilt.
        /// </summary>
        private bool reloaded;
        public static MoveInPlanService Instance
        {
            // Created on first access through the null-coalescing assignment, and the same object
            // is returned until the field is cleared.
            get { return instance ?? (instance = new MoveInPlanService()); }
        }

        private MoveInPlanService()
        {
        }
        ~MoveInPlanService()
        {
            instance = null;
        }

        //used to dispose object when app logout
        public static void DisposeObject()
        {
            // Dropping the reference means the next Instance call starts with reloaded false. The
            // first GetConnectionService afterwards then fetches from the server instead of
            // reading the list stored earlier.
            instance = null;
        }

        /// <summary>
        /// Check if MIM is active.
        /// </summary>
        /// <returns>true/false</returns>
        public async Task<bool> IsMMIOn()
        {
            try
            {
                // Every failure ends at the false below, including a null or error reply and an
                // exception from the call or from parsing. A caller cannot tell an off flag from a
                // failed call.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/CheckExternalMMI", true);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<bool>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "IsMMIOn", ex.Message);
            }

            return false;
        }
        /// <summary>
        /// get MMIRequestReady
        /// </summary>
        public async Task<MMIRequestReady> GetMMIRequestReady(Guid secretToken, int prospectID)
        {
            try
            {
                // ToString gives the GUID in its hyphenated text form, and both values go into the
                // query string as they are.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/RequestReady?secretToken=" + secretToken.ToString() + "&prospectID=" + prospectID, false);
                // A body that is the literal text null is treated like no answer, so the caller
                // gets the Empty fallback rather than a null object.
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value) && !response.Value.Equals("null"))
                {
                    return JsonConvert.DeserializeObject<MMIRequestReady>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetMMIRequestReady", ex.Message);
            }
            // Callers always get an object back, and status Empty marks that nothing usable came
            // from the server. NavigateToMMIFlow handles Empty in the same branch as Processing,
            // Completed and Fatal.
            return new MMIRequestReady()
            {
                RequestReadyStatus = MMIRequestReadyStatus.Empty
            };
        }
        /// <summary>
        /// Get secret token from server.
        /// </summary>
        /// <returns>secret token</returns>
        private async Task<Guid> GetSecretToken(int applicationID)
        {
            try
            {
                // Called by PopulateMoveInData. A failed lookup yields Guid.Empty, which is stored
                // as the payload's secret token with no further check.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/GetSecretTokenFromApplicationID?applicationID={applicationID}", false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<Guid>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetSecretToken", ex.Message);
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Get agent token from server.
        /// </summary>
        /// <returns>agent token</returns>
        private async Task<string> GetTaAgentToken()
        {
            try
            {
                // Returns an empty string on any failure. The address form of
                // NavigateToMMIConnectPage treats an empty token as the signal to show the sorry
                // page.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/GetTaAgentToken", false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<string>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetTaAgentToken", ex.Message);
            }
            return "";
        }

        /// <summary>
        /// Check if this applicationID is in progress.
        /// </summary>
        /// <param name="applicationID">application id</param>
        /// <returns></returns>
        private async Task<bool> IsInProgress(int applicationID)
        {
            try
            {
                // NavigateToMMIFlow calls this before adding a connection log. A true answer stops
                // the flow at the in-progress page, while a failed check returns false and lets
                // the flow continue.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn?applicationID={applicationID}", false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<bool>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "IsInProgress", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Add connection log when start the flow.
        /// </summary>
        /// <param name="moveInData">moverIn data</param>
        /// <returns></returns>
        private async Task<bool> AddConnectionLog(MoveInData moveInData)
        {
            try
            {
                // Posts an empty body, so the application id travels only in the query string.
                var response = await RemoteDataService.Instance.HttpPost($"api/MoveIn/ConnectionLogFromApplicationID/Add?applicationID={moveInData.ApplicationID}", string.Empty);
                if (response != null)
                {
                    // Only a true reply continues to SaveMoveInDataOnServer, so the result is true
                    // just when both the log call and the save succeed. A false reply, an error or
                    // an empty body all return false.
                    if (!response.Error && !string.IsNullOrEmpty(response.Value))
                    {
                        var rs = JsonConvert.DeserializeObject<bool>(response.Value);
                        if (rs)
                        {
                            //save the move in data now
                            return await SaveMoveInDataOnServer(moveInData);
                        }
                        else
                        {
                            return rs;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "AddConnectionLog", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Save move in data in server to get prepared.
        /// </summary>
        /// <param name="moveInData">move in data</param>
        /// <returns>true or false</returns>
        private async Task<bool> SaveMoveInDataOnServer(MoveInData moveInData)
        {
            try
            {
                // The whole move-in object, tokens included, is sent as the request body.
                string json = JsonConvert.SerializeObject(moveInData);
                // An error reply returns false before anything else is updated.
                var response = await RemoteDataService.Instance.HttpPut($"api/MoveIn/UpdateMoveInData", json);
                if (response.Error)
                {
                    return false;
                }

                if (moveInData.PropertyID > 0) //don't let sample property run into this
                {
                    //update property 
                    PropertyModel property = await App.PropertyService.GetProperty(moveInData.PropertyID);

                    // A null property skips the activity item, but the status change further down
                    // still runs.
                    if (property != null)
                    {

                        // The activity item records a move-in against the property, with empty
                        // email fields and status id 0.
                        PropertyActivityItemModel itemPropActivity = new PropertyActivityItemModel();
                        itemPropActivity.StatusName = "Move In";
                        itemPropActivity.PropertyID = property.ID;
                        itemPropActivity.PropDetail = property;
                        itemPropActivity.DateAddedUTC = DateTime.UtcNow;
                        itemPropActivity.ActivityType = PropertyActivityItemType.MoveIn;
                        itemPropActivity.EmailBody = string.Empty;
                        itemPropActivity.EmailSubject = string.Empty;
                        itemPropActivity.StatusID = 0;
                        // Serializing before this assignment means the JSON carries
                        // PropertyActivityItemJSON as null rather than containing itself. That
                        // string is the body posted next, and the post's reply is not checked.
                        itemPropActivity.PropertyActivityItemJSON = JsonConvert.SerializeObject(itemPropActivity);
                        //save activity log item to server
                        await RemoteDataService.Instance.HttpPost("api/Activity/Item/Create", itemPropActivity.PropertyActivityItemJSON);
                    }
                }


                //change status to no longer look
                App.User.Preferences.Status = TenantStatus.NoLongerLooking;
                // Runs whenever the update PUT did not report an error, including for the sample
                // property with id 0. The user's status therefore changes whether or not an
                // activity item was posted.
                await App.UserService.SaveUser();

                return true;
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "SaveMoveInDataOnServer", ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Populate move in data.
        /// </summary>
        /// <param name="appData">application data</param>
        /// <returns>move in data</returns>
        public async Task<MoveInData> PopulateMoveInData(ApplicationData appData)
        {
            try
            {
                // Builds the payload that AddConnectionLog later saves. A null PropDetail or
                // AppDetail throws before the return and ends in the null below.
                MoveInData moveInData = new MoveInData();
                moveInData.IsApprovedApplicant = true;
                moveInData.PropertyID = appData.PropDetail.ID;
                moveInData.Address = appData.PropDetail.Address;
                moveInData.ApplicationID = appData.AppDetail.ID;
                // Goes through App.MoveInPlanService rather than this object, and a failed lookup
                // leaves Guid.Empty in the payload.
                moveInData.SecretToken = await App.MoveInPlanService.GetSecretToken(moveInData.ApplicationID);
                // The lease term is fixed text, and the move-in date is the local current time,
                // not UTC.
                moveInData.LeaseTerm = "na";
                moveInData.MoveInDate = DateTime.Now;
                // Without an MMIToken, the agent token, source property token and prospect id keep
                // their default values.
                if (appData.PropDetail?.MMIToken != null)
                {
                    moveInData.AgentToken = appData.PropDetail.MMIToken.AgentToken;
                    moveInData.SourcePropertyToken = appData.PropDetail.MMIToken.SourcePropertyToken;
                    moveInData.ProspectID = appData.PropDetail.MMIToken.ProspectID;
                }

                return moveInData;
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "PopulateMoveInData", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Navigate to MMI different pages through the MMI ready status.
        /// </summary>
        /// <param name="moveInData">move in data</param>
        /// <param name="service">service to migrate</param>
        /// <param name="requestReady">request ready</param>
        /// <param name="connectionLogAdded">connection log added</param>
        public async Task NavigateToMMIFlow(MoveInData moveInData, string service, MMIRequestReady requestReady = null, bool connectionLogAdded = false)
        {
            try
            {
                // Without a status no route can be chosen, so the method returns without
                // navigating.
                if (requestReady == null)
                {
                    return;
                }
                switch (requestReady.RequestReadyStatus)
                {
                    case MMIRequestReadyStatus.Ready:
                    case MMIRequestReadyStatus.ReadyNoEnergy:
                        // Application id 0 leaves nothing to log against, so this branch shows the
                        // not-found page instead.
                        if (moveInData.ApplicationID != 0)
                        {
                            //if current applicationid is in progress, wait
                            if (await IsInProgress(moveInData.ApplicationID))
                            {
                                await NavigationService.NavigateTo(new MoveInInProgressPage("In Progress", "Another applicant is working on this stuff."));
                                return;
                            }

                            //add connection log
                            var success = connectionLogAdded;
                            if (!success)
                            {
                                success = await AddConnectionLog(moveInData);
                            }

                            if (success)
                            {
                                //navigate to page
                                if (!string.IsNullOrEmpty(requestReady.AppLink))
                                {
                                    // The link is the server's AppLink with GetMMIParam appended
                                    // as raw text. For example, in production with service X the
                                    // link ends in &Source=tenantapp&Service=X.
                                    await NavigationService.NavigateTo(new MoveInWebViewPage("Move Me In", new Uri(requestReady.AppLink + GetMMIParam(service)), moveInData.PropertyID));
                                }
                                else
                                {
                                    await NavigationService.NavigateTo(new MoveInInProgressPage("Sorry", "Can not retrieve information, please try again in a few minutes."));
                                }
                            }
                            else
                            {
                                // A false from AddConnectionLog covers three cases alike: the log
                                // call failing, the server declining, and the save failing.
                                await DialogService.DisplayAlert("Sorry", "Something went wrong, please try again later", "OK");
                            }
                        }
                        else
                        {
                            await NavigationService.NavigateTo(new MoveInInProgressPage("Sorry", "Can not find this application, please try again later."));
                        }
                        break;
                    // These statuses skip both the in-progress check and the connection log. They
                    // open the web view with the extra true argument, or the sorry page when no
                    // link came back.
                    case MMIRequestReadyStatus.Empty:
                    case MMIRequestReadyStatus.Processing:
                    case MMIRequestReadyStatus.Completed:
                    case MMIRequestReadyStatus.Fatal:
                        //navigate to page
                        if (!string.IsNullOrEmpty(requestReady.AppLink))
                        {
                            //navigate to view
                            await NavigationService.NavigateTo(new MoveInWebViewPage("Move Me In", new Uri(requestReady.AppLink + GetMMIParam(service)), moveInData.PropertyID, true));
                        }
                        else
                        {
                            await NavigationService.NavigateTo(new MoveInInProgressPage("Sorry", "Can not retrieve information, please try again in a few minutes."));
                        }
                        break;
                    // Any other status leaves the user on the current page.
                    default:
                        //do nothing
                        break;

                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "NavigateToMMIFlow", ex.Message);
            }
        }

        public async Task NavigateToMMIConnectPage(ApplicationData appData, string service)
        {
            try
            {
                PropertyModel propertyDetails = appData.PropDetail;
                // Spaces in the street number, street and suburb become plus signs, and the four
                // parts are joined with plus signs so the address forms one query value. The post
                // code is added unchanged, and a null part throws and ends in the log below.
                string propertyAdress =
                    propertyDetails.StreetNo.Replace(' ', '+') + "+" +
                    propertyDetails.Street.Replace(' ', '+') + "+" +
                    propertyDetails.Suburb.Replace(' ', '+') + "+" +
                    propertyDetails.PostCode;

                // The prospect id and agent token come from PropDetail.MMIToken, which must be
                // set. The user's name, mobile and email are inserted as they are.
                string uriParam = $"applicationid={appData.AppDetail.ID}&prospectid={propertyDetails.MMIToken.ProspectID}&address={propertyAdress}&firstname={App.User.FirstName}&lastname={App.User.LastName}&mobile={App.User.Mobile}&email={App.User.Email}&agenttoken={propertyDetails.MMIToken.AgentToken}";

                //additional params to mark the request as coming from tenant app for MOM
                string uriParamApp = GetMMIParam(service);

                //connect must be navigate to webview directly, because we need MMI to recognize who is talking to it.
                await NavigationService.NavigateTo(new MoveInWebViewPage("Move Me In", new Uri(GetMMIBaseAddress() + "Connect/Index?" + uriParam + uriParamApp), appData.AppDetail.PropertyID));
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "NavigateToMMIConnectPage - appData", ex.Message);
            }
        }

        /// <summary>
        /// Form of the connect page for an address with no application. It uses the agent token
        /// fetched from the server instead of a property's token and passes property id 0 to the
        /// web view.
        /// </summary>
        public async Task NavigateToMMIConnectPage(string address, string service)
        {
            try
            {
                //agent token
                string agentToken = await GetTaAgentToken();
                // An empty token, which GetTaAgentToken returns on any failure, leads to the sorry
                // page instead of a link.
                if (!string.IsNullOrEmpty(agentToken))
                {
                    string uriParam = $"address={address}&firstname={App.User.FirstName}&lastname={App.User.LastName}&mobile={App.User.Mobile}&email={App.User.Email}&agenttoken={agentToken}";

                    //additional params to mark the request as coming from tenant app for MOM
                    string uriParamApp = GetMMIParam(service);

                    //connect must be navigate to webview directly, because we need MMI to recognize who is talking to it.
                    await NavigationService.NavigateTo(new MoveInWebViewPage("Move Me In", new Uri(GetMMIBaseAddress() + "Connect/Index?" + uriParam + uriParamApp), 0));
                }
                else
                {
                    await NavigationService.NavigateTo(new MoveInInProgressPage("Sorry", "Can not retrieve information, please try again in a few minutes."));
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "NavigateToMMIConnectPage - address", ex.Message);
            }
        }

        /// <summary>
        /// Get MMI ready status from server.
        /// </summary>
        /// <param name="secretToken">secret token</param>
        /// <returns>ready status</returns>
        public async Task<MMIRequestReadyStatus> GetMMIReadyStatus(Guid secretToken)
        {
            try
            {
                // Empty is returned both when the server reports it and on any failure.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/ReadyStatus?secretToken=" + secretToken.ToString(), false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<MMIRequestReadyStatus>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetMMIReadyStatus", ex.Message);
            }
            return MMIRequestReadyStatus.Empty;
        }

        /// <summary>
        /// Get MIM ready status from server.
        /// </summary>
        /// <param name="agentToken">agent token</param>
        /// <param name="sourcePropertyToken">property token</param>
        /// <param name="secretToken">secret token</param>
        /// <returns>ready status</returns>
        public async Task<MMIRequestReadyStatus> GetIsMMIOnPlanExistReadyStatus(Guid agentToken, string sourcePropertyToken, Guid secretToken)
        {
            try
            {
                // All three tokens go into the query string, and the source property token is
                // passed as the string it is.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/IsMMIOnPlanExistReadyStatus?agentToken=" + agentToken.ToString() + "&sourcePropertyToken=" + sourcePropertyToken + "&secretToken=" + secretToken, false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<MMIRequestReadyStatus>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetIsMMIOnPlanExistReadyStatus", ex.Message);
            }
            return MMIRequestReadyStatus.Empty;
        }

        /// <summary>
        /// Check if the plan exists.
        /// </summary>
        /// <param name="agentToken">agent token</param>
        /// <param name="sourcePropertyToken">property token</param>
        /// <returns></returns>
        public async Task<bool> DoesPlanExist(Guid agentToken, string sourcePropertyToken)
        {
            try
            {
                // The literal text null is treated like no answer and gives false, as does any
                // failure.
                var response = await RemoteDataService.Instance.HttpGet("api/MoveIn/HasPlans?agentToken=" + agentToken.ToString() + "&sourcePropertyToken=" + sourcePropertyToken, true);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value) && !response.Value.Equals("null"))
                {
                    return JsonConvert.DeserializeObject<bool>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "DoesPlanExist", ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Get consumptions from server.
        /// </summary>
        /// <param name="state">EnumState</param>
        /// <param name="duration"></param>
        /// <param name="hasPool"></param>
        /// <param name="hasGas"></param>
        /// <param name="people"></param>
        /// <returns>consumptions</returns>
        public async Task<decimal> GetConsumptions(MMIState state, MMIEstimationDuration duration, int people, bool hasPool, bool hasGas)
        {
            try
            {
                // ToString sends enum values by name and booleans as True or False.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/Consumptions?state=" + state.ToString() + "&duration=" + duration.ToString() + "&people=" + people.ToString() + "&hasPool=" + hasPool.ToString() + "&hasGas=" + hasGas.ToString(), false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<decimal>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetConsumptions", ex.Message);
            }
            // Zero is also the failure value, so a real zero estimate cannot be told apart from an
            // error.
            return 0;
        }
        /// <summary>
        /// Get gas price from server.
        /// </summary>
        /// <param name="duration"></param>
        /// <param name="consumption"></param>
        /// <param name="planIDs"></param>
        /// <returns>list</returns>
        public async Task<List<decimal>> GetGasPrice(MMIEstimationDuration duration, double consumption, List<int> planIDs)
        {
            try
            {
                // Each plan id is followed by an underscore, so ids 3 and 7 become 3_7_, and an
                // empty list sends an empty value.
                var sbIDs = new System.Text.StringBuilder();
                foreach (var id in planIDs)
                {
                    sbIDs.Append($"{id}_");
                }
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/GasEstimate?duration=" + duration.ToString() + "&consumption=" + consumption.ToString() + "&planIDs=" + sbIDs.ToString(), false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<List<decimal>>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetGasPrice", ex.Message);
            }
            // Failure is signalled by null, not by an empty list.
            return null;
        }

        /// <summary>
        /// Get provider statements from server.
        /// </summary>
        /// <param name="plan"></param>
        /// <param name="statementType"></param>
        /// <returns>provider statements</returns>
        public async Task<MMIProviderStatement> GetProviderStatement(MMIDefaultPlan plan, string statementType)
        {
            try
            {
                var planID = plan.PlanID.ToString();
                var connectionType = plan.ConnectionType.ToString();

                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/ProviderStatement?planID=" + planID + "&connectionType=" + connectionType + "&statementType=" + statementType, false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    var rs = JsonConvert.DeserializeObject<MMIProviderStatement>(response.Value);
                    // A null deserialization result and any failure both reach the caller as null.
                    if (rs == null)
                    {
                        return null;
                    }
                    return rs;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetProviderStatement", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Get identification of the occupant.
        /// </summary>
        /// <returns>identification</returns>
        public async Task<MMIIdentification> GetMMIIdentification(Guid appToken, MMIOccupant occupant)
        {
            try
            {
                var occupantToken = occupant.AppToken;
                // The date of birth uses the sortable s pattern, which stops at whole seconds,
                // then a dot and seven fraction digits. The result has the form
                // yyyy-MM-ddTHH:mm:ss.fffffff.
                var occupantDOB = occupant.DOB.ToString("s") + "." + occupant.DOB.ToString("fffffff");

                // appToken is sent under the query name secretToken.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/Identity?secretToken=" + appToken.ToString() + "&occupantToken=" + occupantToken.ToString() + "&dob=" + occupantDOB, false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    var rs = JsonConvert.DeserializeObject<MMIIdentification>(response.Value);
                    if (rs == null)
                    {
                        return null;
                    }
                    return rs;
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetMMIIdentification", ex.Message);
            }
            return null;
        }

        public async Task<bool> IsAddressValid(string streetNo, string street, string suburb, string postcode, string state)
        {
            try
            {
                // Address parts are passed as they are, and false means either an invalid address
                // or a failed call.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/ValidateAddress?streetNo=" + streetNo + "&street=" + street + "&suburb=" + suburb + "&postcode=" + postcode + "&state=" + state, false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<bool>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "IsAddressValid", ex.Message);
            }
            return false;
        }

        public async Task<MMIRequestSummary> GetSummary(Guid secretToken)
        {
            try
            {
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/Summary?secretToken=" + secretToken.ToString(), false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<MMIRequestSummary>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetSummary", ex.Message);
            }
            return null;
        }

        public async Task<string> GetIPAddress()
        {
            try
            {
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn/IPAddress", false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<string>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetIPAddress", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Returns a pair: true with an empty message on success, otherwise false with the server's
        /// message or a fixed text.
        /// </summary>
        public async Task<(bool isOK, string message)> SubmitConsent(MMIRequestSubmission submitData, int applicationID)
        {
            // A null submission is rejected before any serialization or logging.
            if (submitData == null)
            {
                return (false, "Submit data is invalid.");
            }

            // Dates are written to whole seconds, with no fraction or offset.
            var jsonSubmitData = JsonConvert.SerializeObject(submitData, new JsonSerializerSettings
            {
                DateFormatString = "yyyy-MM-ddTHH:mm:ss"
            });

            try
            {
                HttpResponse response = null;
                // Production posts to Submit, and any other API type posts the same body and token
                // to DevSubmit.
                if (Globals.APIType == APIType.Production)
                {
                    response = await RemoteDataService.Instance.HttpPost("api/MoveIn/Submit?secretToken=" + submitData.SecretToken.ToString(), jsonSubmitData);
                }
                else
                {
                    response = await RemoteDataService.Instance.HttpPost("api/MoveIn/DevSubmit?secretToken=" + submitData.SecretToken.ToString(), jsonSubmitData);
                }

                if (response != null)
                {
                    // The reply body is itself a serialized HttpResponse, and its inner Error flag
                    // and Value decide the outcome. Success requires that inner Value to be empty.
                    response = JsonConvert.DeserializeObject<HttpResponse>(response.Value);
                    if (response != null && !response.Error && string.IsNullOrEmpty(response.Value))
                    {
                        //completelog
                        await RemoteDataService.Instance.HttpPut($"api/MoveIn/CompleteLogFromApplicationID?applicationID={applicationID}&ip={submitData.IPAddress}", string.Empty);

                        //success
                        return (true, string.Empty);
                    }
                    else
                    {
                        //failed
                        Logger.LogError("MoveInPlanService", "Submit JSON", jsonSubmitData); //we did this so we can get detailed error
                        // On failure the inner Value is parsed as a JSON object, and its Message
                        // property becomes the returned text.
                        JObject jsonReturnData = JObject.Parse(response.Value);
                        if (jsonReturnData == null)
                        {
                            return (false, "Return data is invalid.");
                        }

                        // A missing Message property casts to null, so the returned message can be
                        // null.
                        return (false, (string)jsonReturnData["Message"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "SubmitConsent", ex.Message);
            }
            // Reached after an exception or a null reply. The submitted JSON is logged before the
            // generic message is returned.
            Logger.LogError("MoveInPlanService", "Submit JSON", jsonSubmitData); //we did this so we can get detailed error
            return (false, "An error occurred.");
        }

        public async Task<MoveInData> GetMoveInData()
        {
            try
            {
                // Sends no id in the request, and null means nothing came back or the call failed.
                var response = await RemoteDataService.Instance.HttpGet($"api/MoveIn", false);
                if (response != null && !response.Error && !string.IsNullOrEmpty(response.Value))
                {
                    return JsonConvert.DeserializeObject<MoveInData>(response.Value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogError("MoveInPlanService", "GetMoveInData", ex.Message);
            }
            return null;
        }

        public async Task DisableLog(int applicationID)
        {
            // This method has no try/catch, so any exception from the request reaches the caller.
            await RemoteDataService.Instance.HttpPut($"api/MoveIn/DisableLogFromApplicationID?applicationID={applicationID}", string.Empty);
        }

        #region Private Method
        /// <summary>
        /// Get MMI base address.
        /// </summary>
        /// <returns></returns>
        public string GetMMIBaseAddress()
        {
            // Production and every other API type get different base addresses, and the connect
            // pages append Connect/Index to the result.
            if (Globals.APIType == APIType.Production)
            {
                return "https://app.movemein.com.au/";
            }
            return "https://movemein-app-dev.azurewebsites.net/";
        }

        /// <summary>
        /// Get MMI parameters for different event.
        /// </summary>
        /// <param name="service"></param>
        /// <returns>paramerters</returns>
        private string GetMMIParam(string service)
        {
            //additional params to mark the request as coming from tenant app for MOM
            if (Globals.APIType == APIType.Production)
            {
                // Both forms start with an ampersand, and at every use in this class they follow
                // other query text. The non-production form inserts Test=true before Service.
                return "&Source=tenantapp" + "&Service=" + service;
            }
            return "&Source=tenantapp" + "&Test=true" + "&Service=" + service;
        }

        #endregion

        #region connection service

        public async Task<List<MMIConnectionService>> GetConnectionService()
        {
            try
            {
                // Fetches from the server on the first call of this instance or when the stored
                // timestamp is more than an hour old, and otherwise reads the stored list. For
                // example, a list saved 50 minutes ago is reused, while one saved 61 minutes ago
                // is fetched again.
                if (!reloaded || await Expired())
                    await Reload();

                return await GetAll();
            }
            catch (Exception exception)
            {
                // A failed fetch or save leaves reloaded false, so the next call tries again, and
                // this call returns an empty list.
                LoggerService.TrackError(exception);
            }

            return new List<MMIConnectionService>();
        }

        private async Task Reload()
        {
            // Whatever the typed HttpGet returns is saved without checks.
            var services = await RemoteDataService.Instance.HttpGet<List<MMIConnectionService>>("api/MoveIn/getconnectionservices");

            // The list is saved before the timestamp, and reloaded is set last. An exception in
            // either save therefore leaves the flag false and forces a retry.
            await LocalDataService.Instance.Save(keyMoveInServices, services);

            await LocalDataService.Instance.Save(keyMoveInServicesLastUpdatedUTC, DateTimeOffset.UtcNow);

            reloaded = true;
        }

        /// <summary>
        /// A missing stored list gives an empty list, never null.
        /// </summary>
        async Task<List<MMIConnectionService>> GetAll() =>

            await LocalDataService.Instance.Get<List<MMIConnectionService>>(keyMoveInServices) ?? new List<MMIConnectionService>();

        /// <summary>
        /// True when the last update is more than one hour before now.
        /// </summary>
        async Task<bool> Expired() => await GetLastUpdatedUTC() < DateTimeOffset.UtcNow.AddHours(-1);

        async Task<DateTimeOffset> GetLastUpdatedUTC() =>
            await LocalDataService.Instance.Get<DateTimeOffset>(keyMoveInServicesLastUpdatedUTC);

        #endregion
    }
}
