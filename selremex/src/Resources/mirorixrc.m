function mirorixrc
% Called from matlabrc.m at MATLAB startup (the call block is written by selremex). Adds the
% MiroRix toolbox chosen for this MATLAB version to the path: the folder set as Custom in
% selremex, or else the MIRORIX_DIR environment variable.
release = regexp(version, '^\d+\.\d+', 'match', 'once');
key = ['SOFTWARE\BRANELOR\MiroRix\Active\' release];
folder = '';
try
    if strcmp(winqueryreg('HKEY_LOCAL_MACHINE', key, 'MIRORIX_VERSION'), 'Custom')
        folder = winqueryreg('HKEY_LOCAL_MACHINE', key, 'INSTALL_DIR');
    end
catch
end
if isempty(folder)
    folder = getenv('MIRORIX_DIR');
end
if isempty(folder) || ~exist(folder, 'dir')
    warning('mirorixrc:noToolbox', 'MiroRix toolbox folder not found: %s', folder);
    return;
end
addpath(folder);
