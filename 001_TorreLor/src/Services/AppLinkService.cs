/*
 * Turns an incoming app link into in-app navigation. AppLinkRequestReceived hands the URI to the
 * main thread. There AppLinkRequestReceivedAsync first tries to resolve a property from id,
 * propertyid or gid parameters in the link, logs a breakdown of the URI, then picks a route by the
 * lower-cased path prefix. Most routes first reset to a list page through NavigationService and
 * then push a detail or web page on top. Property routes go through NavigateToPropertyPage, which
 * pushes the top page and then inserts the pages that belong beneath it. The class is a lazily
 * created singleton.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using TorreLor.Model;
using TorreLor.Extensions;
using TorreLor.View;
using TorreLor.View.Property;
using TorreLor.View.Inspections;
using System.Collections.Generic;
using System.Web;
using TorreLor.View.MyActivity;

namespace TorreLor.Services
{
    public class AppLinkService
    {
        /// <summary>
        /// Backing field for Instance; DisposeObject and the finalizer clear it so the next
        /// Instance access builds a new object.
        /// </summary>
        static AppLinkService instance;
        public Uri ApplinkUri { get; set; }
        public bool IsLoginPath { get; set; } = false;

        public bool IsLoaded { get; set; } = false;
        public static AppLinkService Instance => instance ?? (instance = new AppLinkService());
        AppLinkService() { }
        ~AppLinkService() { instance = null; }
        public static void DisposeObject() { instance = null; }


        /// <summary>
        /// Entry point for a received link. A null URI is ignored. The catch here only covers
        /// scheduling, because failures inside the queued lambda are handled by
        /// AppLinkRequestReceivedAsync's own catch.
        /// </summary>
        public void AppLinkRequestReceived(Uri uri)
        {
            try
            {
                if (uri == null)
                    return;

                // Queued without waiting, so this method returns before any navigation happens.
                Device.BeginInvokeOnMainThread(async () => { await AppLinkRequestReceivedAsync(uri); });
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }
        }

        /// <summary>
        /// The order of the else-if chain matters: "/activitysummary" must be tested before
        /// "/activity", because StartsWith("/activity") also matches it. The property is looked up
        /// before routing so every branch can use it. The "/register" and "/application" branches
        /// may replace it with a lookup by the whole original link.
        /// </summary>
        async Task AppLinkRequestReceivedAsync(Uri uri)
        {
            try
            {
                var property = await GetUriPropertyModelAsync(uri);
                // Lower-cased so the prefix, "type=sale" and "sqr=" checks ignore case. The query
                // stays included, so EndsWith("review") in the final branch only matches when no
                // query follows. For example, "/x/review" matches but "/x/review?a=1" does not.
                var uriString = uri.PathAndQuery.ToLower();
                LoggerService.TrackEvent("AppLinkRequestReceived ", GetUriBreakdown(uri));

                if (uriString.StartsWith("/register"))
                {
                    property = await PropertyService.Instance.GetProperty(uri.OriginalString);

                    // Opens the property page only for a resolved property with a non-zero ID and
                    // a link that is neither a sale link nor carries "sqr=". Otherwise a validated
                    // user gets the booking web page on top of the property list.
                    if (property != null && property.ID != 0 && !uriString.Contains("type=sale") && !uriString.Contains("sqr="))
                    {
                        NavigateToPropertyPage(property, false);
                    }
                    else if (App.User.IsUserValidated())
                    {
                        await NavigationService.NavigateToPropertyListPage();
                        await NavigationService.NavigateTo(new WebViewPage(Culture.BookInspection, uri));
                    }
                }
                else if (uriString.StartsWith("/activitysummary") && property != null)
                {
                    var activity = await PropertyService.Instance.GetPropertyActivityAsync(property);
                    await NavigationService.NavigateToActivityListPage();
                    await NavigationService.NavigateTo(new PropertyActivityPage(property, activity), false);
                }
                else if (uriString.StartsWith("/application"))
                {
                    if (property == null)
                        property = await PropertyService.Instance.GetProperty(uri.OriginalString);

                    if (property != null)
                    {
                        await NavigationService.NavigateToApplicationListPage();
                    }
                    else
                    {
                        if (App.User.IsUserValidated())
                        {
                            await NavigationService.NavigateToPropertyListPage();
                            var scripToRun = HttpUtility.ParseQueryString(uri.Query).Get("AppLink");
                            if (!string.IsNullOrEmpty(scripToRun))
                            {
                                if (!scripToRun.StartsWith("https"))
                                    scripToRun = "https://" + scripToRun;
                                await NavigationService.NavigateTo(new WebViewPage("Application", new Uri(scripToRun)));
                            }
                        }
                    }
                }
                else if (uriString.StartsWith("/preference"))
                {
                    await NavigationService.NavigateToPropertyListPage();
                    await NavigationService.NavigateToPreferencesPage(true);
                }
                else if (uriString.StartsWith("/activity"))
                {
                    await NavigationService.NavigateToActivityListPage();
                }
                else if (uriString.StartsWith("/confirmbookedinspections"))
                {
                    await NavigationService.NavigateToPropertyListPage();
                    await NavigationService.NavigateTo(new ConfirmBookedInspectionsPage(), false);
                }
                else if (uriString.StartsWith("/groupinvite"))
                {
                    await NavigationService.NavigateToPropertyListPage();
                    await ShareGroupService.Instance.CheckInvites();
                }
                else if (uri.ToString().Contains("www.inspect-au.example") || uri.ToString().Contains("www.inspect-uk.example"))
                {
                    if (App.User.IsUserValidated())
                    {
                        await NavigationService.NavigateToPropertyListPage();
                        // The title's article depends on the country setting: value 0 gives "Book
                        // an ", any other value gives "Book a ", followed by the lower-cased
                        // inspection word.
                        await NavigationService.NavigateTo(new WebViewPage(((int)PreferencesService.Country == 0 ? "Book an " : "Book a ") + Culture.Inspection.ToLower() , uri));
                    }
                }
                else
                {
                    // Fallback: a resolved property opens its page, with the review page on top
                    // when the path ends in "review". Otherwise a validated user is taken to the
                    // property list.
                    if (property != null)
                        NavigateToPropertyPage(property, uriString.EndsWith("review"));
                    else
                    {
                        if (App.User.IsUserValidated())
                            await NavigationService.NavigateToPropertyListPage();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in routing is logged and the user is sent to the login page.
                LoggerService.TrackError(e);
                await NavigationService.NavigateToLoginPage();
            }
        }

        /// <summary>
        /// Splits PathAndQuery on '/' and parses each non-empty section for "?key=value" pairs. In
        /// practice only the section holding the query yields pairs. The search stops at the first
        /// section with id or propertyid (id wins when both are present), eid (only logged, no
        /// property) or gid. For "/property?id=42" the sections are "" and "property?id=42", which
        /// gives {id:"42"} and GetProperty(42). Exceptions are logged and null is returned.
        /// </summary>
        async Task<PropertyModel> GetUriPropertyModelAsync(Uri uri)
        {
            PropertyModel property = null;
            try
            {
                if (uri != null)
                {
                    var sections = uri.PathAndQuery.Split('/');
                    if (sections != null)
                    {
                        foreach (var section in sections)
                        {
                            if (section.Length > 0)
                            {
                                var pars = GetUriSectionParameters(section);
                                if (pars?.Count > 0)
                                {
                                    if (pars.ContainsKey("id") || pars.ContainsKey("propertyid"))
                                    {
                                        var propID = 0;
                                        if (pars.ContainsKey("id"))
                                            int.TryParse(pars["id"], out propID);
                                        else
                                            int.TryParse(pars["propertyid"], out propID);

                                        // An unparsable id leaves propID at 0, so zero, negative
                                        // and non-numeric ids all end the search with no property.
                                        if (propID <= 0)
                                            break;

                                        property = await PropertyService.Instance.GetProperty(propID);
                                        break;
                                    }
                                    else if (pars.ContainsKey("eid"))
                                    {
                                        var eid = pars["eid"];
                                        LoggerService.TrackError(new Exception("par contains key eid"), new Dictionary<string, string> { { "par_eid", eid } });
                                        break;
                                    }
                                    else if (pars.ContainsKey("gid"))
                                    {
                                        var gid = pars["gid"].ParseToGuid();
                                        // Ends the search without a lookup when IsNotEmpty reports
                                        // the parsed gid as empty.
                                        if (!gid.IsNotEmpty())
                                            break;

                                        property = await PropertyService.Instance.GetPropertyByGuid(gid);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerService.TrackError(e);
            }

            return property;
        }

        /// <summary>
        /// Builds the telemetry dictionary for the received link. A link with no query logs an
        /// empty breakdown. The query is split on '&amp;', so the first parameter keeps its leading
        /// '?'. For "?id=4&amp;x=1" this gives "3.1 - Parameter 1" = "?id=4" and "3.2 - Parameter
        /// 2" = "x=1". The counter only advances on non-empty pieces.
        /// </summary>
        Dictionary<string, string> GetUriBreakdown(Uri uri)
        {
            Dictionary<string, string> breakdown = new Dictionary<string, string>();
            
            if (String.IsNullOrEmpty(uri.Query))
                return breakdown;
            
            breakdown.Add("0 - OriginalString", uri.OriginalString);
            breakdown.Add("1 - Host", uri.Host);
            breakdown.Add("2 - AbsolutePath", uri.AbsolutePath);
            breakdown.Add("3 - Query", uri.Query);
            var queryParameters = uri.Query.Split('&');
            var count = 1;
            foreach (var section in queryParameters)
            {
                if (!String.IsNullOrEmpty(section))
                {
                    breakdown.Add("3." + count.ToString() + " - Parameter " + count.ToString(), section);
                    count += 1;
                }
            }
            
            
            return breakdown;
        }
        /// <summary>
        /// Parses only the text after the first '?'. Keys are lower-cased and values are
        /// URL-unescaped. Pieces without '=' are skipped, and a value is only the text between the
        /// first and second '='. For example, "property?ID=42&amp;Ref=a%20b" gives {id:"42", ref:"a
        /// b"}. A repeated key makes Dictionary.Add throw, which GetUriPropertyModelAsync catches,
        /// logs, and turns into a null property.
        /// </summary>
        public Dictionary<string, string> GetUriSectionParameters(string uriSection)
        {
            var pars = new Dictionary<string, string>();
            var queries = uriSection.Split('?');

            if (queries.Length > 1)
            {
                var parameters = queries[1].Replace("?", "").Split('&');
                foreach (var p in parameters)
                {
                    var param = p.Split('=');
                    if (param != null && param.Length > 1)
                    {
                        pars.Add(param[0].ToLower(), Uri.UnescapeDataString(param[1]));
                    }
                }
            }

            return pars;
        }

        /// <summary>
        /// Picks the base list by what the user has with the property: an enquiry leads to the
        /// enquiries list, activity to the activity list, and neither to the property list. It then
        /// pushes the top page, the review or the property page. Pages that belong beneath it are
        /// inserted afterwards with InsertPageBefore, so Back walks review, property, activity,
        /// list. Callers don't wait for it, so errors are only logged here.
        /// </summary>
        void NavigateToPropertyPage(PropertyModel property, bool showReview)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (property == null)
                        return;

                    var activity = await PropertyService.Instance.GetPropertyActivityAsync(property);
                    var enquiry = await EnquiryService.Instance.GetEnquiryOnProperty(property.ID);

                    if (enquiry != null)
                    {
                        await NavigationService.NavigateToInspectionListEnquiriesPage();
                        var propertyPage = new PropertyPage(property, enquiry.EnqDetail, null);

                        if (showReview)
                        {
                            var review = new PropertyReviewPage(property, new Command(() => { }));
                            await NavigationService.NavigateTo(review, false);

                            // Inserted after the push, because InsertPageBefore needs the review
                            // page already on the navigation stack.
                            NavigationService.Navigation.InsertPageBefore(propertyPage, review);
                        }
                        else
                            await NavigationService.NavigateTo(propertyPage, false);
                    }
                    else if (activity?.Count > 0)
                    {
                        await NavigationService.NavigateToActivityListPage();
                        var propertyPage = new PropertyPage(property, null, null);

                        if (showReview)
                        {
                            var review = new PropertyReviewPage(property, new Command(() => { }));
                            await NavigationService.NavigateTo(review, false);

                            var activityPage = new PropertyActivityPage(property, activity, propertyPage);

                            // Insert order gives activity, property, review from bottom to top:
                            // each insert goes directly below review.
                            NavigationService.Navigation.InsertPageBefore(activityPage, review);
                            NavigationService.Navigation.InsertPageBefore(propertyPage, review);

                        }
                        else
                        {
                            await NavigationService.NavigateTo(propertyPage, false);
                            var activityPage = new PropertyActivityPage(property, activity, propertyPage);

                            NavigationService.Navigation.InsertPageBefore(activityPage, propertyPage);
                        }
                    }
                    else
                    {
                        await NavigationService.NavigateToPropertyListPage();
                        var propertyPage = new PropertyPage(property, null, null);

                        if (showReview)
                        {
                            var review = new PropertyReviewPage(property, new Command(() => { }));
                            await NavigationService.NavigateTo(review, false);

                            NavigationService.Navigation.InsertPageBefore(propertyPage, review);
                        }
                        else
                        {
                            await NavigationService.NavigateTo(propertyPage, false);
                        }
                        
                    }
                }
                catch (Exception e)
                {
                    LoggerService.TrackError(e);
                }
            });
        }
    }
}
