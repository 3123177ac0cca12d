/*
 * Shared string constants: plugin-relative folder and file names, and the timestamp pattern used
 * for CheckWorkResponse.
 */
namespace Resto.Front.Api.qualaTec
{
    
    public class Consts
    {
        public const string RESTO_PLACE = "Plugins/Resto.Front.Api.qualaTec/";
        public const string DOWNLOAD_DIRECTORY = "download";
        public const string FILE_NAME = "Resto.Front.Api.qualaTec.zip";
        public const string VERSION_INFO_FILE_NAME = "application.json";
        public const string MD5_FILE_NAME = "md5_sum";
        public const string OLD_UPDATE_PATH = "update";
        public const string OLD_TEMP_PATH = "tmp";
        

        /// <summary>
        /// 24-hour clock (HH), with dot-separated date parts and no time zone.
        /// </summary>
        public const string TMST_FORMAT = "yyyy.MM.dd HH:mm:ss";
    }
}
