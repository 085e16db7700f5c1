/*
 * Maps enum values from across the model to the text shown to users, with one GetDisplayString
 * overload per enum type. Each overload is a switch. Values it does not list fall to a default,
 * which is an "Unknown ..." message in some overloads and an empty string in the rest. A few
 * labels change at run time: property categories read Globals.APILocation, and the inspection
 * labels and the Inspections footer text read Culture. Only the overloads for MoveInWith,
 * PropertyCategory and PropertyFeature are extension methods; the rest must be called as
 * Enumerations.GetDisplayString(value).
 */
using System;
using static Xamarin.Essentials.Permissions;

namespace TorreLor.Model
{
    public static class Enumerations
    {
        /// <summary>
        /// Any value not listed, such as a number cast to TenantStatus that matches no member,
        /// returns "Unknown status" rather than empty text.
        /// </summary>
        public static string GetDisplayString(TenantStatus tenantStatus)
        {
            switch (tenantStatus)
            {
                case TenantStatus.ActivelyLooking: return "Actively looking";
                case TenantStatus.JustBrowsing: return "Just browsing";
                case TenantStatus.NeedSomethingNow: return "Need something now";
                case TenantStatus.NeedSomethingSoon: return "Need something soon";
                case TenantStatus.NoLongerLooking: return "No longer looking";

                default: return "Unknown status";
            }
        }

        /// <summary>
        /// BeforeDate and AfterDate give only the lead-in words; the date itself is not part of
        /// this text. Unlisted values return "Unknown Move In Date".
        /// </summary>
        public static string GetDisplayString(MoveInBy moveInBy)
        {
            switch (moveInBy)
            {
                case MoveInBy.Now: return "Move in now";
                case MoveInBy.BeforeDate: return "Move in before";
                case MoveInBy.AfterDate: return "Move in after";
                case MoveInBy.NoDate: return "No set move in date";
                default: return "Unknown Move In Date";
            }
        }

        /// <summary>
        /// Can be called as moveInWith.GetDisplayString(). Single reads "Just Me", while the other
        /// groups say who the person is moving with.
        /// </summary>
        public static string GetDisplayString(this MoveInWith moveInWith)
        {
            switch (moveInWith)
            {
                case MoveInWith.Single: return "Just Me";
                case MoveInWith.Couple: return "Moving with a partner";
                case MoveInWith.Friends: return "Moving with friends";
                case MoveInWith.Family: return "Moving with family";
                default: return "Unknown Move In Group";
            }
        }

        /// <summary>
        /// Townhouse and Unit change wording when Globals.APILocation is APILocation.UK: a unit
        /// reads "Flat" there and "Apartment" for any other location, while House is the same
        /// everywhere. The location is read on each call, so the text follows its current value.
        /// </summary>
        public static string GetDisplayString(this PropertyCategory propertyCategory)
        {
            switch (propertyCategory)
            {
                case PropertyCategory.House: return "House";
                case PropertyCategory.Townhouse: return Globals.APILocation == APILocation.UK ? "Terrace House" : "Townhouse";
                case PropertyCategory.Unit: return Globals.APILocation == APILocation.UK ? "Flat" : "Apartment";
                default: return "Unknown Property Category";
            }
        }

        /// <summary>
        /// The Inspections text is Culture.Inspection plus "s", so it uses the same term as the
        /// inspection labels. None reads "Sign In Required", and any value not listed gives empty
        /// text.
        /// </summary>
        public static string GetDisplayString(FooterMenuOption footerMenuOption)
        {
            switch (footerMenuOption)
            {
                case FooterMenuOption.Activity: return "Activity";
                case FooterMenuOption.Search: return "Search Listings";
                case FooterMenuOption.Inspections: return Culture.Inspection + "s";
                case FooterMenuOption.Applications: return "Applications";
                case FooterMenuOption.MoveMeIn: return "Move Me In";
                case FooterMenuOption.MoveIn: return "Move In";
                case FooterMenuOption.Preferences: return "Preferences";
                case FooterMenuOption.None: return "Sign In Required";
                default: return "";
            }
        }

        /// <summary>
        /// Alarm reads "Alarm System" and BathTub is split into two words; any unlisted feature
        /// gives empty text.
        /// </summary>
        public static string GetDisplayString(this PropertyFeature feature)
        {
            switch (feature)
            {
                case PropertyFeature.Furnished: return "Furnished";
                case PropertyFeature.BathTub: return "Bath Tub";
                case PropertyFeature.PetsAllowed: return "Pets Allowed";
                case PropertyFeature.Pool: return "Pool";
                case PropertyFeature.Cooling: return "Cooling";
                case PropertyFeature.Heating: return "Heating";
                case PropertyFeature.SolarPanels: return "Solar Panels";
                case PropertyFeature.FloorArea: return "Floor Area";
                case PropertyFeature.Dishwasher: return "Dishwasher";
                case PropertyFeature.Ensuite: return "Ensuite";
                case PropertyFeature.Alarm: return "Alarm System";
                default: return "";
            }
        }

        /// <summary>
        /// Collapses many detailed statuses into a few labels by exact value, not by range as
        /// EnquiryModel does. A status missing from every case therefore gives empty text. For
        /// example, NewEnquiry and NoTimesWeekendBlackout both read "Waiting".
        /// </summary>
        public static string GetDisplayString(InspectionStatus inspStatus)
        {
            switch (inspStatus)
            {
                case InspectionStatus.NewEnquiry:
                case InspectionStatus.ReadviseTimes:
                case InspectionStatus.PropertyNotListedPendingAgentConfirmation:
                case InspectionStatus.AdHoc:
                case InspectionStatus.CopiedEnquiry:
                case InspectionStatus.PropertyNotListed:
                case InspectionStatus.PropertyNoAvailDate:
                case InspectionStatus.PropertyNoROL:
                case InspectionStatus.TipAlertOnly:
                case InspectionStatus.NoTimes:
                case InspectionStatus.NoTimesBeforeVacateAvailDate:
                case InspectionStatus.NoTimesAfterVacateAvailDate:
                case InspectionStatus.NoTimesAppOfferReceived:
                case InspectionStatus.NoTimesWeekendBlackout:
                case InspectionStatus.NoTimesInternalTimesOnly:
                    return "Waiting";

                // ViewedTimes still reads "Times Advised"; only TimesReadvised and
                // TimesNotSuitable get labels of their own at this stage.
                case InspectionStatus.TimesAdvised:
                case InspectionStatus.ViewedTimes:
                    return "Times Advised";

                case InspectionStatus.TimesReadvised:
                    return "Times Readvised";

                case InspectionStatus.TimesNotSuitable:
                    return "Unsuitable Times";

                // Both quick-registration values share the plain "Registered" label. Reminder,
                // confirmation and change statuses get separate labels below.
                case InspectionStatus.Registered:
                case InspectionStatus.QuickReg:
                case InspectionStatus.QuickRegistered:
                    return "Registered";

                case InspectionStatus.RemindedSMSReply:
                    return "Reminded";

                case InspectionStatus.ConfirmedSMSReply:
                    return "Confirmed";

                case InspectionStatus.ChangedProspect:
                case InspectionStatus.ChangedAgent:
                    return "Changed";

                // A no-show is labelled with Culture.Inspected, the same as every inspected
                // status.
                case InspectionStatus.InspectionNoShow:
                case InspectionStatus.InspectedProperty:
                case InspectionStatus.InspectedWelcome:
                case InspectionStatus.InspectedApplyInterestedUnknown:
                case InspectionStatus.InspectedNotApplyingInterested:
                case InspectionStatus.InspectedApplyingInterested:
                case InspectionStatus.InspectedAlreadyAppliedMaybeInterested:
                    return Culture.Inspected;

                case InspectionStatus.CancelledInterested:
                case InspectionStatus.CancelInspection:
                case InspectionStatus.CancelledProspect:
                case InspectionStatus.CancelledSMSReply:
                case InspectionStatus.CancelledAgent:
                    return "Cancelled";

                // All three of these values read "Leased", including those named for a sale.
                case InspectionStatus.OffListLeasedSold:
                case InspectionStatus.CancelledAgentLeasedSold:
                case InspectionStatus.AdvisedWaitingLeasedSold:
                    return "Leased";

                case InspectionStatus.CancelledAgentWithdrawn:
                case InspectionStatus.AdvisedWaitingWithdrawn:
                    return "Withdrawn";

                // Expiry and the general Inactive status share one label; Unsubscribed keeps its
                // own.
                case InspectionStatus.EnquiryExpired:
                case InspectionStatus.Inactive:
                    return "Inactive";

                case InspectionStatus.Unsubscribed:
                    return "Unsubscribed";

                // These two values label notices about a property rather than a stage of an
                // inspection.
                case InspectionStatus.NotifyProspectsOnList:
                    return "New Property";

                case InspectionStatus.PriceReduction:
                    return "Price Reduction";

                default: return "";
            }
        }

        /// <summary>
        /// Gas reads "Natural Gas" to set it apart from BottledGas; any unlisted connection type
        /// gives empty text.
        /// </summary>
        public static string GetDisplayString(MMIConnectionType connectionType)
        {
            switch (connectionType)
            {
                case MMIConnectionType.Electricity: return "Electricity";
                case MMIConnectionType.Gas: return "Natural Gas";
                case MMIConnectionType.BottledGas: return "Bottled Gas";
                case MMIConnectionType.Internet: return "Internet";
                case MMIConnectionType.PayTV: return "Pay TV";
                case MMIConnectionType.Phone: return "Phone";
                case MMIConnectionType.Insurance: return "Insurance";
                default: return "";
            }
        }

        /// <summary>
        /// Licence reads "Drivers Licence"; any unlisted identification type gives empty text.
        /// </summary>
        public static string GetDisplayString(MMIIdentificationType identificationType)
        {
            switch (identificationType)
            {
                case MMIIdentificationType.Licence: return "Drivers Licence";
                case MMIIdentificationType.Passport: return "Passport";
                case MMIIdentificationType.Medicare: return "Medicare";
                default: return "";
            }
        }

        /// <summary>
        /// Only the two attendance choices have text; any other value gives empty text.
        /// </summary>
        public static string GetDisplayString(MMIInspectionAttendance inspectionAttendance)
        {
            switch (inspectionAttendance)
            {
                case MMIInspectionAttendance.Attend: return "Attend In Person";
                case MMIInspectionAttendance.LeaveKeys: return "Leave Keys";
                default: return "";
            }
        }

        /// <summary>
        /// Only the two key locations have text; any other value gives empty text.
        /// </summary>
        public static string GetDisplayString(MMIKeyLocation keyLocation)
        {
            switch (keyLocation)
            {
                case MMIKeyLocation.MeterBox: return "Meter Box";
                case MMIKeyLocation.LetterBox: return "Letter Box";
                default: return "";
            }
        }

        /// <summary>
        /// Each label is fixed text, and any unlisted window gives empty text.
        /// </summary>
        public static string GetDisplayString(MMIEnergexInspectionWindow energexInspWindow)
        {
            switch (energexInspWindow)
            {
                case MMIEnergexInspectionWindow.From8: return "8am-1pm";
                case MMIEnergexInspectionWindow.From9: return "9am-2pm";
                case MMIEnergexInspectionWindow.From10: return "10am-3pm";
                case MMIEnergexInspectionWindow.From11: return "11am-4pm";
                // The noon window is written as "12pm-5pm"; the other windows give five-hour spans
                // that start at the named hour.
                case MMIEnergexInspectionWindow.From12: return "12pm-5pm";
                case MMIEnergexInspectionWindow.From1: return "1pm-6pm";
                default: return "";
            }
        }

        /// <summary>
        /// Empty and any unlisted value both give string.Empty, so the text alone cannot tell an
        /// unset concession from one that has no label here.
        /// </summary>
        public static string GetDisplayString(MMIConcessionType concessionType)
        {
            switch (concessionType)
            {
                case MMIConcessionType.Empty:
                    return string.Empty;
                case MMIConcessionType.HCC:
                    return "Centrelink Health Care Card";
                case MMIConcessionType.PCC:
                    return "Pensioner Concession Card";
                case MMIConcessionType.QGSC:
                    return "Queensland Seniors Card";
                case MMIConcessionType.IMMI:
                    return "ImmiCard";
                case MMIConcessionType.DVAGC:
                    return "DVA Gold Card";
                case MMIConcessionType.DVPC:
                    return "DVA Pension Concession Card";
                case MMIConcessionType.DVAGC_WW:
                    return "DVA Gold Card (War Widows Pension only)";
                case MMIConcessionType.DVAGC_TPI:
                    return "DVA Gold Card (Special Rate TPI Pension only)";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Other gives the literal word "Other", and any unlisted value gives string.Empty.
        /// </summary>
        public static string GetDisplayString(MMILifeSupportType lifeSupportType)
        {
            switch (lifeSupportType)
            {
                case MMILifeSupportType.PAPDevice:
                    return "PAP Device";
                case MMILifeSupportType.ExternalFeedingPump:
                    return "External Feeding Pump";
                case MMILifeSupportType.Phototherapy:
                    return "Phototherapy";
                case MMILifeSupportType.HomeDialysis:
                    return "Home Dialysis";
                case MMILifeSupportType.Respirator:
                    return "Respirator";
                case MMILifeSupportType.Oxygen:
                    return "Oxygen";
                case MMILifeSupportType.Concentrator:
                    return "Concentrator";
                case MMILifeSupportType.Other:
                    return "Other";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each label is a single start hour. As with concessions, Empty and any unlisted value
        /// both give string.Empty.
        /// </summary>
        public static string GetDisplayString(MMIAusgridInspectionTime ausgridInspectionTime)
        {
            switch (ausgridInspectionTime)
            {
                case MMIAusgridInspectionTime.Empty:
                    return string.Empty;
                case MMIAusgridInspectionTime.At8:
                    return "8am";
                case MMIAusgridInspectionTime.At9:
                    return "9am";
                case MMIAusgridInspectionTime.At10:
                    return "10am";
                case MMIAusgridInspectionTime.At11:
                    return "11am";
                case MMIAusgridInspectionTime.At12:
                    return "12pm";
                case MMIAusgridInspectionTime.At1:
                    return "1pm";
                case MMIAusgridInspectionTime.At2:
                    return "2pm";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Each label repeats the member name; any unlisted duration gives empty text.
        /// </summary>
        public static string GetDisplayString(MMIEstimationDuration estimationDuration)
        {
            switch (estimationDuration)
            {
                case MMIEstimationDuration.Monthly:
                    return "Monthly";
                case MMIEstimationDuration.Quarterly:
                    return "Quarterly";
                case MMIEstimationDuration.Semiannually:
                    return "Semiannually";
                case MMIEstimationDuration.Annually:
                    return "Annually";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Unspecified reads "Not Specified" rather than blank, NonSmoker reads "No" and Smoker
        /// reads "Yes", so only values outside these three give empty text.
        /// </summary>
        public static string GetDisplayString(Smoker smoker)
        {
            switch (smoker)
            {
                case Smoker.Unspecified:
                    return "Not Specified";
                case Smoker.NonSmoker:
                    return "No";
                case Smoker.Smoker:
                    return "Yes";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Follows the same three-way pattern as Smoker: "Not Specified" for Unspecified, "No" for
        /// NotReceiving and "Yes" for Receiving.
        /// </summary>
        public static string GetDisplayString(FinancialSupport financialSupport)
        {
            switch (financialSupport)
            {
                case FinancialSupport.Unspecified:
                    return "Not Specified";
                case FinancialSupport.NotReceiving:
                    return "No";
                case FinancialSupport.Receiving:
                    return "Yes";
                default:
                    return string.Empty;
            }
        }
    }
}
