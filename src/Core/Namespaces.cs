// Namespaces the scripts import that hold nothing here.
namespace Core.UI
{
}

namespace Core.Data
{
}

namespace Core.Data.SecureObjects
{
}

namespace Core.Analytics.OverwriteTests
{
}

namespace Core.Analytics.GoogleAnalytics
{
}
