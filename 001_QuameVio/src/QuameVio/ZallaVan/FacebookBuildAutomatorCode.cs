/*
 * Builds the text of PHP files for a web folder: product pages with Open Graph tags for Facebook
 * purchases, a page that prints the version, and a shared config. Each product page requires
 * config.php from the folder above its own. It uses the $itemsUrl that config defines to build its
 * image and page URLs, so GenerateConfigCode's output must be deployed there. The app id in every
 * page is read from FacebookSettings when the text is generated.
 */
using System.Text;
using Facebook.Unity.Settings;

namespace QuameVio.ZallaVan
{
    public class FacebookBuildAutomatorCode
    {
        private const string liveCoinPackUrl = "";
        private const string testCointPackUrl = "";

        public static string GenerateCoinpackCode(int coinpackIndex, string description, float price)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?php require __DIR__ . '/../config.php'; ?>");
            sb.AppendLine("<!DOCTYPE html><html>");
            sb.AppendLine("\t<head prefix=");
            sb.AppendLine("\t\t\"og: http://ogp.me/ns#");
            sb.AppendLine("\t\tfb: http://ogp.me/ns/fb#");
            sb.AppendLine("\t\tproduct: http://ogp.me/ns/product#\">");
            // The app id comes from whichever entry FacebookSettings.SelectedAppIndex points at,
            // so changing the selected app changes the generated pages.
            sb.AppendLine("\t\t<meta property=\"fb:app_id\"\t\t\t\t\tcontent=\"" + FacebookSettings.AppIds[FacebookSettings.SelectedAppIndex] + "\" />");
            sb.AppendLine("\t\t<meta property=\"og:type\"\t\t\t\t\tcontent=\"og:product\" />");
            // For coinpackIndex 3, the page gets the title "Coin Pack 3", the image coin3.png and
            // the URL coinpack3.php, all under $itemsUrl.
            sb.AppendLine("\t\t<meta property=\"og:title\"\t\t\t\t\tcontent=\"Coin Pack " + coinpackIndex + "\" />");
            sb.AppendLine("\t\t<meta property=\"og:image\"\t\t\t\t\tcontent=\"<?= $itemsUrl ?>/coin" + coinpackIndex + ".png\" />");
            sb.AppendLine("\t\t<meta property=\"og:description\"\t\t\t\tcontent=\"" + description + "\" />");
            sb.AppendLine("\t\t<meta property=\"og:url\"\t\t\t\t\t\tcontent=\"<?= $itemsUrl ?>/coinpack" + coinpackIndex + ".php\" />");
            sb.AppendLine("\t\t<meta property=\"product:price:amount\"\t\tcontent=\"" + price + "\" />");
            sb.AppendLine("\t\t<meta property=\"product:price:currency\"\t\tcontent=\"USD\" />");
            sb.AppendLine("\t</head>");
            sb.AppendLine("</html>");

            return sb.ToString();
        }

        public static string GenerateImpulseIapCode(int coinpackIndex, string description, float price, string title, string sku)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?php require __DIR__ . '/../config.php'; ?>");
            sb.AppendLine("<!DOCTYPE html><html>");
            sb.AppendLine("\t<head prefix=");
            sb.AppendLine("\t\t\"og: http://ogp.me/ns#");
            sb.AppendLine("\t\tfb: http://ogp.me/ns/fb#");
            sb.AppendLine("\t\tproduct: http://ogp.me/ns/product#\">");
            sb.AppendLine("\t\t<meta property=\"fb:app_id\"\t\t\t\t\tcontent=\"" + FacebookSettings.AppIds[FacebookSettings.SelectedAppIndex] + "\" />");
            sb.AppendLine("\t\t<meta property=\"og:type\"\t\t\t\t\tcontent=\"og:product\" />");
            // Unlike the coin pack page, the title comes from the caller, the image is always
            // coin1.png and the URL is named after the sku.
            sb.AppendLine("\t\t<meta property=\"og:title\"\t\t\t\t\tcontent=\"" + title + "\" />");
            sb.AppendLine("\t\t<meta property=\"og:image\"\t\t\t\t\tcontent=\"<?= $itemsUrl ?>/coin1.png\" />");
            sb.AppendLine("\t\t<meta property=\"og:description\"\t\t\t\tcontent=\"" + description + "\" />");
            sb.AppendLine("\t\t<meta property=\"og:url\"\t\t\t\t\t\tcontent=\"<?= $itemsUrl ?>/" + sku + ".php\" />");
            sb.AppendLine("\t\t<meta property=\"product:price:amount\"\t\tcontent=\"" + price + "\" />");
            sb.AppendLine("\t\t<meta property=\"product:price:currency\"\t\tcontent=\"USD\" />");
            sb.AppendLine("\t</head>");
            sb.AppendLine("</html>");

            return sb.ToString();
        }

        public static string GenerateVersionCode(string bundleVersion)
        {
            // bundleVersion is echoed as a quoted PHP string literal.
            return "<?php\necho '" + bundleVersion.Replace("\\", "\\\\").Replace("'", "\\'") + "';\n?>";
        }

        public static string GenerateConfigCode()
        {
            return "<?php\n$itemsUrl = htmlspecialchars('https://'. $_SERVER['HTTP_HOST']. dirname($_SERVER['SCRIPT_NAME']), ENT_QUOTES);\n?>";
        }
    }
}
