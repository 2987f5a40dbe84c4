// Stand-in for NetSparkleUpdater's SecurityMode (no registry here serves the library).
namespace NetSparkleUpdater.Enums;

public enum SecurityMode
{
    Strict
}
