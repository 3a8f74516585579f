/*
 * Maps supplier meal-plan names onto a small set of standard board bases, tests whether a name is
 * one of those standard bases, and tests whether a name appears in a comma-separated list. Every
 * label that GetMappedBoardBasis assigns in its switch is in the IsMasterBoardBasis list, so a
 * mapped result can be checked against that list. The three methods keep no shared state and can
 * be called in any order.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    public static class MapHotelBoardBasis
    {
        /// <summary>
        /// Normalises a supplier meal-plan name: it upper-cases, trims and removes dots before
        /// matching, so "B.B." matches "BB". Unknown names return that normalised form.
        /// </summary>
        public static string GetMappedBoardBasis(string BoardBasis)
        {
            // A null BoardBasis throws here. ToUpper uses the current culture. Example: " b.b. "
            // becomes "BB" and then maps to "BED & BREAKFAST".
            switch (BoardBasis.ToUpper().Trim().Replace(".", ""))
            {
                // "ROOM ONLY" has no case of its own. It reaches the default branch and comes back
                // unchanged, which is already the standard label.
                case "RO":
                case "RD":
                case "NONE":
                case "SEE ROOM DESCRIPTION":
                case "BEST AVAILABLE":
                case "ALL RATES":
                // The dash in these labels is an en dash, so a hyphen in the input does not match.
                case "OFFLINE – ROOM ONLY":
                case "OPEN BAR":
                case "OVERNIGHT ONLY":
                case "ACCOMMODATION ONLY":
                case "ROOM ONLY BASIS":
                case "BEST AVAILABLE RATE ROOM ONLY":
                case "BEST AVAILABLE RATE":
                case "ROOM ONLY BASIS-PROMOTION":
                case "ROOM ONLY (NON-REFUNDABLE)":

                case "NO BREAKFAST":
                    BoardBasis = "ROOM ONLY";
                    break;
                case "BB":
                case "BE":
                case "BC":
                case "RB":
                case "BREAKFAST":
                // "&AMP;" matches names that arrive still HTML-encoded, after upper-casing.
                case "ROOM &AMP; BREAKFAST":
                case "BREAKFAST ENGLISH":
                case "BREAKFAST CONTINENTAL":
                case "BED AND BREAKFAST":
                case "ROOM AND BREAKFAST":

                case "A LA CARTE BREAKFAST":
                case "AMERICAN BREAKFAST":
                // Suhoor-only names count as breakfast, while "BED & IFTAR" and "IFTAR" further
                // down map to "DINNER".
                case "BED & SUHOOR":
                case "BOXED / TAKE-AWAY BREAKFAST":
                case "BREAKFAST (2 PEOPLE ONLY)":
                case "BREAKFAST SERVED IN ROOM":
                case "BUFFET BREAKFAST":
                case "BUFFET CONTINENTAL BREAKFAST":
                case "CHINESE & WESTERN BREAKFAST":
                case "CHINESE BREAKFAST":
                case "COLD BUFFET BREAKFAST":
                case "CONTINENTAL BREAKFAST":
                case "ENGLISH BREAKFAST":
                case "GRAB & GO BREAKFAST":
                case "HOT BREAKFAST":
                case "HOT BUFFET BREAKFAST":
                case "IRISH BREAKFAST":
                case "LIGHT CONTINENTAL BREAKFAST":
                case "MINI BREAKFAST":
                case "MINI BUFFET BREAKFAST":
                case "OFFLINE – BREAKFAST":
                case "SCANDINAVIAN BREAKFAST":
                case "SCOTTISH BREAKFAST":
                case "SUHOOR":
                case "OVERNIGHT AND BREAKFAST":

                case "HOT BUFFET":
                case "CONTINENTAL":
                case "COLD BUFFET":
                case "AMERICAN":
                case "IRISH":
                case "ISRAELI":
                case "ROOM SERVICE(CONTINENTAL)":
                case "SCANDINAVIAN":
                case "ENGLISH":
                case "SCOTTISH":
                // A mixed plan with breakfast and half board maps to the lower plan here, but "1
                // HALF BOARD + 1 FULL BOARD" maps to "FULL BOARD".
                case "1 BED AND BREAKFAST + 1 HALF BOARD":
                case "BED BREAKFAST / HALF BOARD":
                case "BED &AMP; BREAKFAST":
                case "BED AND BREAKFAST (BED &AMP; BREAKFAST)":
                case "BED AND BREAKFAST (NON-REFUNDABLE)":
                    BoardBasis = "BED & BREAKFAST";
                    break;
                // "IFTAR & SUHOOR" and "IFTAR OR SUHOOR" in this group count as half board.
                case "HB":
                case "BREAKFAST & LIGHT EVENING MEAL":
                case "HALF BOARD - DINNER (2 PEOPLE ONLY)":
                case "HALF BOARD - LUNCH (2 PEOPLE ONLY)":
                case "HALF BOARD (2 PEOPLE ONLY)":
                case "HALF BOARD (BOXED LUNCH)":
                case "HALF BOARD (DINNER)":
                case "HALF BOARD (LUNCH)":
                case "HALF BOARD WITH BEVERAGES":
                case "IFTAR & SUHOOR":
                case "IFTAR OR SUHOOR":
                case "HALF BOARD WITH BEVERAGES INCLUDED":
                // Though it reads as room and dinner, this name maps to "HALF BOARD", not
                // "DINNER".
                case "FULL ROOM AND DINNER":
                case "HALF BOARD PLUS":
                case "HALF BOARD WITH DINE AROUND":
                case "HALF BOARD- SOFT DRINKS PACKAGE":
                case "PLATINUM HALF BOARD-ALCOHOL PACKAGE":

                case "HALF BOARD DINNER":
                    BoardBasis = "HALF BOARD";
                    break;
                case "FB":
                case "FB-LE":
                case "FB-FE":
                case "FULL BOARD (2 PEOPLE ONLY)":
                case "FULL BOARD INCLUDING BEVERAGES":
                case "FULL BOARD BEVERAGES INCLUDED":
                case "1 HALF BOARD + 1 FULL BOARD":
                case "FULL BOARD PLUS":
                case "FULL BOARD WITH DINE AROUND":
                case "FULL FULL BOARD":
                    BoardBasis = "FULL BOARD";
                    break;
                // "UL" and "ULTRA" are grouped with all-inclusive.
                case "AI":
                case "UL":
                case "ULTRA":
                case "ALL INCLUSIVE (2 PEOPLE ONLY)":
                case "ALL INCLUSIVE LIGHT":
                case "ALL INCLUSIVE LIGHT (2 PEOPLE ONLY)":
                case "ALL INCLUSIVE PREMIUM":
                case "ALL INCLUSIVE SOFT":
                case "ALL INCLUSIVE STANDARD":
                    BoardBasis = "ALL INCLUSIVE";
                    break;

                case "BED & IFTAR":
                case "IFTAR":
                    BoardBasis = "DINNER";
                    break;
                case "SC":
                // This label must match the input after normalising, hyphen and spaces included.
                case "DO NOT USE - SELF CATERING":
                    BoardBasis = "SELF CATERING";
                    break;
                case "LUNCH (BUFFET)":
                    BoardBasis = "LUNCH";
                    break;
                case "DINNER (BUFFET)":
                    BoardBasis = "DINNER";
                    break;
                default:
                    // The input is normalised again, so unknown names still come back upper-cased,
                    // trimmed and without dots. Example: "D.B.B." returns "DBB", and "Disney
                    // Dining" returns "DISNEY DINING", which is a master name.
                    BoardBasis = BoardBasis.ToUpper().Trim().Replace(".", "");
                    break;
            }
            return BoardBasis;
        }

        /// <summary>
        /// Reports whether a name is one of the standard board bases. The check is a
        /// case-insensitive exact match, without trimming.
        /// </summary>
        public static bool IsMasterBoardBasis(string BoardBasis)
        {
            // The list is rebuilt on every call. Order does not matter, because only membership is
            // tested.
            List<string> MealList = new List<string>();
            MealList.Add("ROOM ONLY");
            MealList.Add("BED & BREAKFAST");
            MealList.Add("HALF BOARD");
            MealList.Add("FULL BOARD");
            MealList.Add("ALL INCLUSIVE");
            MealList.Add("LUNCH");
            MealList.Add("DINNER");
            MealList.Add("SELF CATERING");
            // The colons and plus signs in these names survive GetMappedBoardBasis, which removes
            // only dots, so a mapped Disney name can still match here.
            MealList.Add("DISNEY FB PLUS: +15 RESTAURANTS");
            MealList.Add("DISNEY FB PREMIUM: +20 RESTAURANTS");
            MealList.Add("DISNEY FB STANDARD: +5 RESTAURANTS");
            MealList.Add("DISNEY HB HOTEL: DINNER AT HOTEL");
            MealList.Add("DISNEY HB PLUS: +15 RESTAURANTS");
            MealList.Add("DISNEY HB PREMIUM: +20 RESTAURANTS");
            MealList.Add("DISNEY HB STANDARD: +5 RESTAURANTS");
            MealList.Add("DISNEY DINING");
            MealList.Add("DISNEY DELUXE DINING");
            MealList.Add("DISNEY QUICK SERVICE MEAL");
            MealList.Add("DISNEY QUICK SERVICE");
            // List.Contains compares whole strings exactly after upper-casing. "half board " with
            // a trailing space returns false, and a null name throws.
            if (MealList.Contains(BoardBasis.ToUpper()))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Exact case-insensitive match against a comma list. Items are not trimmed, so "BB, HB"
        /// does not match "HB".
        /// </summary>
        public static bool checkBoardBasisExist(string Meals, string CompareMeal)
        {
            // Meals is split again on every pass, and k runs from 0 to the last item. An empty
            // Meals gives one empty item, so an empty CompareMeal returns true. A null Meals
            // throws.
            for (int k = 0; k <= (Meals.Split(',').Length - 1); k++)
            {
                // Example: Meals "BB,HB" and CompareMeal "hb" match at k = 1 and return true.
                if (CompareMeal.ToUpper() == Meals.Split(',')[k].ToUpper())
                    return true;
            }
            // Reached only when no item matched, including when CompareMeal differs from every
            // item only by spaces.
            return false;
        }
    }
}
