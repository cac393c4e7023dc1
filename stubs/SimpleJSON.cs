// Stand-in for the SimpleJSON library: src/AMConfigsParser names the namespace in a using,
// and nothing of it is called, so the namespace is all there is.
namespace SimpleJSON
{
}
