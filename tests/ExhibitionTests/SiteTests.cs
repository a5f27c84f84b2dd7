using System;
using System.Net.Http;
using Xunit;

namespace ExhibitionTests
{
    /// <summary>The web sites as a browser uses them; test.sh starts them first.</summary>
    public class SiteTests
    {
        public static readonly string AlleVio = Environment.GetEnvironmentVariable("ALLEVIO_URL") ?? "http://127.0.0.1:8081";

        public static string Get(string url)
        {
            using (HttpClient client = new HttpClient())
            {
                HttpResponseMessage response = client.GetAsync(url).Result;
                response.EnsureSuccessStatusCode();
                return response.Content.ReadAsStringAsync().Result;
            }
        }

        [Fact]
        public void IndexPagesShowTheExhibition()
        {
            Assert.Contains("<span id=\"ExhID\">1</span>", Get(AlleVio + "/Index/Index"));
            Assert.Contains("<span id=\"ExhID\">7</span>", Get(AlleVio + "/Index/WebShowIndex?ExhID=7"));
            Assert.Contains("<span id=\"ExhID\">0</span>", Get(AlleVio + "/Index/WebShowIndex"));
        }
    }
}
