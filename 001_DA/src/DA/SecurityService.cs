/*
 * Declares an empty SecurityService class with only a parameterless constructor.
 */
namespace DA
{
    public class SecurityService
    {
        public SecurityService()
        {
        }
 
    }
}
