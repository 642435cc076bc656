/*
 * Autofac module. It registers the settings and app-info types the app supplies under their shared
 * abstractions, and wires the feedback chain: FeedbackServiceClient, FeedbackClient, and
 * FeedbackService both as itself and as IFeedbackService.
 */
using Autofac;
using LANRAVAN.Logging.Feedback;
using LANRAVAN.Infrastructure.Settings;

namespace LANRAVAN.Logging
{
    public class LoggingModule<TUserSettings, TAppSettings, TAppInfo> : Module
        where TUserSettings : IUserSettings
        where TAppSettings : IAppSettings
    where TAppInfo : ApplicationInfo
    {
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            builder.RegisterType<TUserSettings>().As<IUserSettings>();
            builder.RegisterType<TAppSettings>().As<IAppSettings>();
            builder.RegisterType<TAppInfo>().As<ApplicationInfo>();

            // With Autofac's default per-dependency lifetime, each resolve of FeedbackClient
            // builds and starts a new request queue.
            builder.RegisterType<FeedbackServiceClient>().AsSelf();
            builder.RegisterType<FeedbackClient>().AsSelf();

            builder.RegisterType<FeedbackService>().AsSelf();

            builder.RegisterType<FeedbackService>().As<IFeedbackService>();
        }
    }
}
