/*
 * Static fields shared across the program: the main form, the connection, the API helper, the
 * DoNotCheckConnection value and one firmware manager.
 */
namespace BRALADEX
{
public static class G {
    public static FormMain formMain;
    public static IConn Conn;
    public static Library.Worker.ApiHelper Api;
    public static int DoNotCheckConnection = 0;
    public static FirmwareManager Fw_manager = new FirmwareManager();
}
}
