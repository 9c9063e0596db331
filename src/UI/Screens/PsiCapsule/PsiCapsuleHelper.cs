/*
 * Scans the stored psi capsules through PsiCapsuleInfo's state. One query asks whether any capsule
 * is ready to upgrade and also affordable with the player's money. The other picks the ready
 * capsule with the highest Order and does not check money.
 */
using ServerData;
using ServerSide;
using System.Linq;

namespace UI.Screens.PsiCapsule
{
    public static class PsiCapsuleHelper
    {
        public static bool HasReadyToUpgradePsiCapsule()
        {
            var storage = Storage.GetStorage();
            foreach (var psiCapsule in storage.PsiCapsules.Values)
            {
                // PsiCapsuleInfo is rebuilt for each capsule from the current user statistics.
                var psiCapsuleInfo = new PsiCapsuleInfo(psiCapsule);
                if (psiCapsuleInfo.State == PsiCapsuleInfo.StateE.ReadyToUprgade)
                {
                    var moneyCounts = ServerSide.UserInfo.MoneyCount.CreateFromServerMoneyCounts(psiCapsuleInfo.PsiCapsuleLevel.Price);
                    // Returns at the first capsule that is both ready and affordable.
                    if (UserInfo.GetUserInfo().HasEnoughMoney(moneyCounts))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        public static bool TryFindReadyToUpgradeCapsule(ref ServerData.PsiCapsule modelInfo)
        {
            var storage = Storage.GetStorage();
            // Descending Order means the highest-ordered ready capsule wins. When none is ready,
            // modelInfo is left unchanged.
            var psiCapsules = storage.PsiCapsules.Values.OrderByDescending(psiCapsule => psiCapsule.Order);
            foreach (var psiCapsule in psiCapsules)
            {
                var psiCapsuleInfo = new PsiCapsuleInfo(psiCapsule);
                if (psiCapsuleInfo.State == PsiCapsuleInfo.StateE.ReadyToUprgade)
                {
                    modelInfo = psiCapsule;
                    return true;
                }
            }

            return false;
        }
    }
}
