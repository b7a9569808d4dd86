// Stand-in for the user-reporting panel of Unity's cloud feedback service (Unity Cloud Diagnostics user
// reporting sample, global UserReportingPanel). Nothing is sent: a report request is only counted.
using UnityEngine;

public class UserReportingPanel : MonoBehaviour
{
    /// <summary>Stand-in record (not a service API): how many reports were asked for.</summary>
    public static int StandInReportRequests { get; private set; }

    public void CreateUserReport()
    {
        StandInReportRequests++;
        Debug.Log("User report requested (the feedback service is not available headless)");
    }
}
