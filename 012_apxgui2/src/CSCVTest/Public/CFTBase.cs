/// <summary>
/// Holds source and destination parent paths and a command type for derived classes.
/// </summary>
class CFTBase
{
    protected string        m_strSource_parent_path;
    protected string        m_strDest_parent_path;
    protected ft_type       m_nCommandType;

    

    public CFTBase()
    {

    }
}
