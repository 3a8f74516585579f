using System;
using System.Collections.Generic;
using System.Linq;

namespace HotelBookingEngine
{
    /// <summary>
    /// Cancellation rules shared by the supplier adapters. Every supplier deadline is moved
    /// earlier by the agent's PrePaymentDeadline days, never before today.
    /// </summary>
    public static class CancelPolicy
    {
        /// <summary>
        /// Policy text of a result whose earliest supplier deadline is given (one not after today,
        /// DateTime.MinValue included, is non refundable).
        /// </summary>
        public static string getCnxPolicy(DateTime deadline, int prePaymentDeadline)
        {
            return getCnxPolicyText(deadline <= DateTime.Now.Date ? deadline : deadline.AddDays(-prePaymentDeadline).Date);
        }

        /// <summary>
        /// Policy text of a finished penalty list: free until the first penalty starts.
        /// </summary>
        public static string getCnxPolicy(CancelPenaltyType[] penalties)
        {
            return getCnxPolicyText(penalties.Min(p => p.Start).Date);
        }

        private static string getCnxPolicyText(DateTime freeUntil)
        {
            return freeUntil <= DateTime.Now.Date ? "Non Refundable" : "Free CXL until " + freeUntil.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// When the supplier gave no policy: 100 percent from today to check-out.
        /// </summary>
        public static void getDefaultCancelPolicy(ref CancelPenaltiesType policies, DateTime end)
        {
            if (policies == null) policies = new CancelPenaltiesType();
            CancelPenaltyType penalty = new CancelPenaltyType();
            penalty.Start = DateTime.Now.Date;
            penalty.End = end;
            penalty.AmountPercent = new AmountPercentType();
            penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.PERCENT;
            penalty.AmountPercent.Percent = 100;
            policies.CancelPenalties = new CancelPenaltyType[] { penalty };
        }

        /// <summary>
        /// Sets the penalty's window from the supplier's, moved by the agent's prepayment deadline.
        /// </summary>
        public static void getCancelPolicyDeadLine(ref CancelPenaltyType penalty, Agent agent, DateTime start, DateTime end, string traceId, string supplier)
        {
            penalty.Start = AgentDate(start, agent);
            penalty.End = AgentDate(end, agent);
        }

        /// <summary>
        /// As above, and adds the penalty to the list.
        /// </summary>
        public static void getCancelPolicyDeadLine(ref CancelPenaltyType penalty, Agent agent, DateTime start, DateTime end, string traceId, string supplier, ref List<CancelPenaltyType> list)
        {
            getCancelPolicyDeadLine(ref penalty, agent, start, end, traceId, supplier);
            list.Add(penalty);
        }

        private static DateTime AgentDate(DateTime supplierDate, Agent agent)
        {
            DateTime date = supplierDate.AddDays(-(agent != null ? agent.PrePaymentDeadline : 0));
            return date < DateTime.Now.Date ? DateTime.Now.Date : date;
        }
    }

    /// <summary>
    /// Display text of the rooms of one offer: one entry per room, alike rooms grouped.
    /// </summary>
    public static class HotelRoomsInfo
    {
        /// <summary>
        /// ["Double", "Double", "Single"] gives "2 x Double, Single".
        /// </summary>
        public static string GetHotelRoomInfo(List<string> items)
        {
            return string.Join(", ", items.GroupBy(i => i).Select(g => g.Count() > 1 ? g.Count() + " x " + g.Key : g.Key));
        }
    }

    /// <summary>
    /// The agent's credentials for one supplier.
    /// </summary>
    public static class Credentials
    {
        /// <summary>
        /// Finds the mapping of the three-letter supplier code and writes its live (or test)
        /// user name, password and miscellaneous field; false when the agent has no such mapping.
        /// </summary>
        public static bool getCredentials(List<AgentSupplierMapping> mapping, ref string userName, ref string password, ref string miscellaneousField, string traceId, string supplierCode, bool isLive = true)
        {
            AgentSupplierMapping supplier = mapping == null ? null : mapping.FirstOrDefault(m => string.Equals(m.SupplierCode, supplierCode, StringComparison.OrdinalIgnoreCase));
            if (supplier == null) return false;
            userName = isLive ? supplier.LiveUserName : supplier.TestUserName;
            password = isLive ? supplier.LivePassword : supplier.TestPassword;
            miscellaneousField = isLive ? supplier.LiveMiscellaneousField : supplier.TestMiscellaneousField;
            return true;
        }
    }
}
