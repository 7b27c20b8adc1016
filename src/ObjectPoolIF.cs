// A pooled object's component: called each time ObjectPoolManager hands the object out
public interface ObjectPoolIF
{
	void Initialize();
}
