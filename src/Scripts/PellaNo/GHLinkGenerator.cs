/*
 * Builds a link URL from a GHLinkData by prefixing each query piece with its key and joining the
 * pieces after the base address.
 */
using System.Linq;
using UnityEngine;

public class GHLinkGenerator
{
    private string baseURL = "http://redirect.example/redirect?";

    private string ac = "ac=", env = "env=test", game = "&game=mm1", lang = "&lang=", partner = string.Empty,
        pf = "&pf=", printOnBrowser = string.Empty, subject = "&subject=",
        udid = "&udid=", version = "&version=";

    private string generatedURL = string.Empty;

    public GHLinkGenerator(GHLinkData data)
    {
        ac = ac + data.action.ToString();

        subject = subject + data.game.ToString();
        lang = lang + LangManager.Instance.CurrentLanguage;

        partner = data.GetPartner();

        pf = pf + data.GetPlatform();

        printOnBrowser = printOnBrowser + data.ShouldPrintOnBrowser();

        udid = udid + data.GetDeviceID();

        version = version + Application.version;

        //No games in URL for support
        if (ac.Contains("support"))
        {
            subject = string.Empty;
        }

        // The placeholders take base, ac, game, subject, lang, partner, pf, udid and version in
        // that order. This gives for example
        // base?ac=like&game=mm1&subject=d14&lang=…&pf=android&udid=…&version=….
        string s = string.Format("{0}{1}{2}{3}{4}{5}{6}{7}{8}", baseURL, ac, game, subject, lang, partner, pf, udid, version, env);
        generatedURL = s;
    }

    public override string ToString()
    {
        return generatedURL;
    }
}
