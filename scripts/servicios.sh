# Starts what the program and its tests need when it is not running, on this machine
# (sourced by test.sh and run.sh): a display, MariaDB with the program's databases and
# its seed user, Firebird, and the stand-ins in stubs/.
mkdir -p /tmp/fincasbox
if [ -z "$DISPLAY" ]; then
    export DISPLAY=:99
    xdpyinfo -display :99 >/dev/null 2>&1 || { Xvfb :99 -screen 0 1280x800x24 >/dev/null 2>&1 & sleep 2; }
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start >/dev/null
mysql -e "CREATE DATABASE IF NOT EXISTS comunbox; CREATE DATABASE IF NOT EXISTS admin_fincas;
  CREATE USER IF NOT EXISTS 'YOUR_DB_USER'@'localhost' IDENTIFIED BY 'YOUR_DB_PASSWORD';
  CREATE USER IF NOT EXISTS 'YOUR_DB_USER'@'127.0.0.1' IDENTIFIED BY 'YOUR_DB_PASSWORD';
  GRANT ALL ON *.* TO 'YOUR_DB_USER'@'localhost'; GRANT ALL ON *.* TO 'YOUR_DB_USER'@'127.0.0.1';"
mysql comunbox < sql/comunbox.sql
mysql comunbox -e "INSERT IGNORE INTO users (username, pass, user_group_id) VALUES ('admin_demo', '<password>', 11)"
