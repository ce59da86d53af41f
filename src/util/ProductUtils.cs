/*
 * Converts a weight in grams into the unit named by a product's unit string. It also tells whether
 * a unit string names a weight. An empty unit leaves the gram value as it is.
 */
using System;

namespace weltator.util
{
    public static class ProductUtils
    {
        /// <summary>
        /// 将一定重量转换为指定单位的重量
        /// </summary>
        /// <param name="gWeight"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static float getWeightByUnit(float gWeight, string unit)
        {
            if (TextUtils.isEmpty(unit))
            {
                return gWeight;
            } else
            {
                // Kilogram spellings (千克, 公斤, and kg in any case) divide by 1000, so 1500 g with
                // "kg" gives 1.5.
                if (unit.Equals("千克") || unit.Equals("公斤") || unit.EqualsIgnoreCase("kg"))
                {
                    gWeight = gWeight / 1000;
                }
                else
                {
                    // The switch compares case-sensitively, so only the listed spellings match. 斤
                    // and the 500 g forms divide by 500 (1500 g gives 3), and 两 divides by 50
                    // (1500 g gives 30). Any other unit, grams included, returns the input
                    // unchanged.
                    switch (unit)
                    {
                        case "斤":
                        case "500g":
                        case "500G":
                        case "500克":
                            gWeight = gWeight / 500;
                            break;
                        case "两":
                            gWeight = gWeight / 50;
                            break;
                    }
                }
            }
            return gWeight;
        }


        /// <summary>
        /// 判断该单位是否是个重量
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool isUnitOfWeight(string unit)
        {
            if (TextUtils.isEmpty(unit))
            {
                return false;
            }
            // This list is wider than the units getWeightByUnit converts: grams are kept as they are.
            return unit.Equals("斤") || unit.Equals("两")
                    || unit.Equals("克") || unit.Equals("公斤") || unit.Equals("千克")
                    || unit.EqualsIgnoreCase("g") || unit.EqualsIgnoreCase("kg")
                    || unit.EqualsIgnoreCase("500g") || unit.EqualsIgnoreCase("500克");
        }
    }
}
