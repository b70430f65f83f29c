/*
 * Data holder with three settable strings: live, platform and content.
 */
namespace NortaRix.ThirdStreamPlugin2.Interface
{
    public class CommonData
    {
        public string live { get; set; }
        public string platform { get; set; }
        public string content { get; set; }
    }
}
