using LorroZo.FileHandling.NativeImporters.PingReaders;

namespace LorroZo.FileHandling.NativeImporters.PingConsumers
{
  // define interface IPingConsumer
  public interface IPingConsumer
  {

    // method to tell consumer to process ping
    void process_ping( PingData ping );

    // tell consumer we are done processing pings
    void Completed();
  }
}
