/*
 * Shape of an update-check reply: the newer version and its HTTPS package link nested under URL.
 */
namespace RealPresenceContent.Model.Orion.JsonData
{
    public class CheckUpdateResponse
    {
        public string version { get; set; }   
        public URL URL { get; set; }
    }

    public class URL
    {
        public string https { get; set; }
    }
}
