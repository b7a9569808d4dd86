// Stand-in for the user-reporting panel of Unity's cloud feedback service (Unity Cloud Diagnostics user
// reporting sample, global UserReportingPanel). Nothing is sent: a report request is only logged.
using UnityEngine;

public class UserReportingPanel : MonoBehaviour
{
    public void CreateUserReport()
    {
        Debug.Log("User report requested (the feedback service is not available headless)");
    }
}
