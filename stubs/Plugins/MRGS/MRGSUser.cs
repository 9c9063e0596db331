// Stand-in for the MRGS SDK's MRGSUser: a user registered with the service.
namespace MRGS
{
    public class MRGSUser
    {
        public string UserId { get; set; }
    }
}
