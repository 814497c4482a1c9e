// Namespaces that the Forest files import; they hold nothing these files use.
namespace Boxa.BOXAI { }
namespace Boxa.Mass { }
