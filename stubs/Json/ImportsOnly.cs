// Stand-in for the namespaces NowYouKnow.Compatibility.MiniJSON and STP.Util (outside helper libraries): the game only imports them (Deeplinks.cs aliases Json), calling none of their members.
namespace NowYouKnow.Compatibility.MiniJSON
{
    public static class Json { }
}

namespace STP.Util
{
    public static class ImportsOnly { }
}
