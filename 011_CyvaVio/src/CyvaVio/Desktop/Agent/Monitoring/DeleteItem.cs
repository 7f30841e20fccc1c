/*
 * A path queued for deletion, with when it was added and failed attempts.
 */
using System;

namespace CyvaVio.Desktop.Agent.Monitoring
{

  public class DeleteItem
  {
    public string FullPath { get; set; }
    public DateTime AddedTime { get; set; }
    public int FailedAttempts { get; set; }
    public bool ReplaceWithStub { get; set; }
  }
}
