/*
 * Checks that CustomSerializer writes members marked JsonPropertyTypeAsName under the name of
 * their type, for both an array and a single object, and leaves unmarked members under their own
 * names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NorsaVo;
using RestSharp;
using Xunit;

public class CustomSerializerTests {
    public class LevelEnd { public int level; }
    public class Score { public int points; }

    public class Body {
        [JsonPropertyTypeAsName] public LevelEnd[] events = { new LevelEnd { level = 3 } };
        [JsonPropertyTypeAsName] public Score best = new Score { points = 7 };
        public string plain = "kept";
    }

    [Fact]
    public void MarkedMembersAreWrittenUnderTheirTypeName() {
        var json = JObject.Parse(new CustomSerializer().Serialize(new Parameter("", new Body(), ParameterType.RequestBody)));

        Assert.Equal(3, (int)json["LevelEnd"][0]["level"]);
        Assert.Equal(7, (int)json["Score"]["points"]);
        Assert.Equal("kept", (string)json["plain"]);
        // Three keys means the marked members are not also written under their field names, events
        // and best.
        Assert.Equal(3, json.Count);
    }
}
