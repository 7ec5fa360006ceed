internal enum ft_type { ft_upload, ft_download };
internal enum arcList_mode { arc_none, arc_read, arc_write};
