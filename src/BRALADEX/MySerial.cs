/*
 * Serial port whose Dispose first disposes the stream held in SerialPort's private
 * internalSerialStream field, which it finds by reflection, and then runs the normal SerialPort
 * disposal.
 */
using System.IO;
using System.IO.Ports;

namespace BRALADEX
{
    public class MySerial : SerialPort
    {
        protected override void Dispose(bool disposing)
        {
            try
            {

                // If the field is missing, fi is null and the resulting exception lands in the
                // outer catch, so base.Dispose still runs.
                var fi = typeof(SerialPort).GetField("internalSerialStream", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                var stream = fi.GetValue(this) as Stream;
                if (stream != null)
                {
                    try
                    {
                        stream.Dispose();
                    }
                    catch
                    {
                    }
                    
                }
            }catch 
            {
                
            }
            base.Dispose(disposing);
        }

    }
}
