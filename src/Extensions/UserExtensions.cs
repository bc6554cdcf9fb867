/*
 * Derives an operator number for FDM.Client from a user's InsuranceNumber. It falls back to 97
 * when the user is null, the number is blank, or the number fails the Operator check or parse.
 */
using FDM.Client;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.BoiteNoire.Extensions
{
    internal static class UserExtensions
    {
        public const string KioskUserName = "System";
        private const int KioskInsuranceNumber = 97;

        public static bool IsKiosk(this IUser user)
        {
            // A null user also counts as a kiosk, so the two methods below return 97 for a null
            // user instead of throwing.
            return string.IsNullOrWhiteSpace(user?.InsuranceNumber);
        }

        /// <summary>
        /// Возвращает идентификатор операциониста или 97, если это Киоск или идентификатор недействителен
        /// </summary>
        public static string GetSocialNumber(this IUser user)
        {
            if (!user.IsKiosk() && Operator.ValidateOperatorId(user.InsuranceNumber))
                return user.InsuranceNumber;
            return KioskInsuranceNumber.ToString();
        }

        public static long GetSocialNumberLong(this IUser user)
        {
            if (user.IsKiosk())
                return KioskInsuranceNumber;
            long result;
            if (!Operator.TryParseSocialSecurityNumber(user.InsuranceNumber, out result))
                return KioskInsuranceNumber;
            return result;
        }

    }
}
