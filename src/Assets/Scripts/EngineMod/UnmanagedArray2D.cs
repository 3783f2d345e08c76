// A raw block of unmanaged memory that the world saves and loads as bytes
public unsafe interface UnmanagedArray2D
{
	void* bytes { get; }
	int sizeInBytes { get; }
	void reallocInBytes(int newByteSize, bool zeroNew = false);
}
