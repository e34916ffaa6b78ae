/*
 * Choice between Button and Submit input kinds, with Button as zero.
 */
namespace Ozeki;

public enum OzSubmitInputType : byte
{
    Button = 0,
    Submit = 1
}
