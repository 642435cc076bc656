/*
 * A base for application identity: subclasses supply the version and product name, and Platform is
 * "Windows" unless overridden.
 */
namespace LANRAVAN.Infrastructure.Settings
{
    public abstract class ApplicationInfo
    {
        public abstract string ApplicationVersion { get; }

        public abstract string ProductName { get; }

        public virtual string Platform => "Windows";
    }
}
