/*
 * Holds compile-time settings: request timeout, API base address and referer, version and channel
 * identifiers, WeChat identifiers, a debug switch and numeric course ids. CheckIsDev is the only
 * logic; it treats the build as a development one when the base URL contains "dev" or uses plain
 * http.
 */
using System;

namespace DaldeZo.VelsaTec.Constant
{
  public class AppConfig
  {
    //超时时间为 10 s
    public const int Timeout = 10;

    //URL
    public const string Url = "https://prod-api.app.example/api/v1/";

    public const string Referer = "referer.app.example";

    public const string VersionName = "1.3.0";

    public const string BuildNumber = "26";

    public const long AppVersionId = 2112261910111L;

    public const long ChannelId = 50005;

    public const string WxAppId = "WX_APP_ID_PLACEHOLDER";

    public const string WxMpUserName = "WX_MP_USER_NAME_PLACEHOLDER";

    //开发时候置为 true， 其余为 false
    public const bool EnableDebug = false;

    //课程ID
    public const long MainLessonCourseId = 10;
    public const long FreeModeCourseId = 11;
    public const long RhythmTrainerCourseId = 12;
    public const long SheetMusicCourseId = 13;
    public const long BeatTrainerCourseId = 14;
    public const long MetronomeGames = 15;

    public static bool CheckIsDev()
    {
      // With the URL set above, neither check matches, so this returns false.
      return Url.Contains("dev") || Url.Contains("http://");
    }

  }
}
