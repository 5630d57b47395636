/*
 * Holds the numeric codes used for roles, stock, project and website types, and turns codes back
 * into enum member names.
 */
using System;

namespace EvmeLio.ENum
{ 
    public class Constants
    {
        public enum RegistrationType
        {
            Admin = 1,
        }

        public enum StockType
        {
            Author = 1,
            Publication = 2,
            Subject = 3
        }

        /// <summary>
        /// The values are explicit and skip 3 to 5, so renumbering a member would change what any
        /// stored code means.
        /// </summary>
        public enum ProjectType
        {
            DASHBOARD = 0,
            CB = 1,
            CP = 2,
            MD = 6
        }

        public enum WebsiteType
        {
            CB = 1,
            CP = 2
        }
    }

    /// <summary>
    /// Pairs a numeric code with its display name.
    /// </summary>
    public class EnumToClass
    {
        public int Value { get; set; }

        public string Name { get; set; }
    }

    public static class EnumToName
    {
        public static string GetRolesName(int Role)
        {
            var RoleName = "";

            if (Role == (int)Constants.RegistrationType.Admin)
                RoleName = Constants.RegistrationType.Admin.ToString();
            else
                RoleName = Constants.RegistrationType.Admin.ToString();

            return RoleName;
        }

        public static string GetBookTypeName(int Type)
        {
            var TypeName = "";

            // Enum ToString yields the member name, so 1 returns CB, while 2 or any other number
            // returns CP.
            if (Type == (int)Constants.WebsiteType.CB)
                TypeName = Constants.WebsiteType.CB.ToString();
            else
                TypeName = Constants.WebsiteType.CP.ToString();

            return TypeName;
        }
    }
}
