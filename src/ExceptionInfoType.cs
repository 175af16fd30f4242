/*
 * Kind of failure whose name begins each BusinessException entry.
 */
namespace GarsaNex.Util;

public enum ExceptionInfoType
{
	SystemError
}
