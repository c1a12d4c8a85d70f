using System;
using System.Net.Http;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// the rows a test needs, written through the ticket server that the app itself calls
public static class db
{
    static HttpClient client = new HttpClient();

    public static string sql(string q)
    {
        // Uses the same endpoint as the app, so rows land where pcloud reads them.
        HttpResponseMessage r = client.GetAsync(new pcloud().endpoint + "?query=" + Uri.EscapeDataString(q)).Result;
        string body = r.Content.ReadAsStringAsync().Result;
        if (!r.IsSuccessStatusCode)
            throw new Exception(body);
        return body;
    }

    public static int insert(string q)
    {
        // An INSERT answers with the new row's id as plain text.
        return int.Parse(sql(q));
    }

    // a fresh owner: nothing of a former run stays under it
    public static int owner(int n)
    {
        // Every table is keyed by owner, and tests run one at a time, so tests that use different
        // owner numbers never see each other's rows.
        foreach (string t in new[] { "rooms", "shows", "users", "reserves", "journaux", "pms", "sc", "sms" })
            sql("DELETE FROM " + t + " WHERE owner=" + n);
        return n;
    }
}
